/*
 * Contract for a dialog shown inside a host: it exposes its UIDialog and back action, and takes
 * back and removal callbacks that name the host.
 */
using Mineria.Data;
using UnityEngine;

namespace Mineria.GUI {

    public interface IHostedDialog {
        UIDialog Dialog {  get;  }

        IHostedDialogBackAction BackAction {  get;  }

        bool OnBack(IHostingDialog host);

        void OnRemoved(IHostingDialog host, IHostedDialog newHostChild);
    }

}
