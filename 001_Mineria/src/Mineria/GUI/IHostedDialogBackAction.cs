/*
 * Disposable back action tied to a dialog type, whose GoBack takes a host and child and returns an
 * IHostedDialog.
 */
using System;

namespace Mineria.GUI {
    public interface IHostedDialogBackAction : IDisposable {
        System.Type DialogType {  get;  }
        IHostedDialog GoBack(IHostingDialog host, IHostedDialog child);
    }
}
