/*
 * Contract for a dialog that hosts child dialogs: it exposes a title, title color, loading flag
 * and view rectangle, and hosts or closes children by instance or by type.
 */
using UnityEngine;

namespace Mineria.GUI {

    public interface IHostingDialog {
        string Title { get; set;  }
        Color TitleColor { get; set;  }
        bool IsLoading {  get; set; }

        Rect ViewRect {  get;  }

        UIDialog Dialog {
            get;
        }

        void HostDialog(IHostedDialog dialog);

        void CloseHostedDialogOfType(System.Type childType);

        void CloseHostedDialog(IHostedDialog dialog);
    }

}
