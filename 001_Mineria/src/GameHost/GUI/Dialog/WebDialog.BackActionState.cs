/*
 * Going back rebuilds the web popup for the stored Url under the given host; the argument is not
 * used.
 */
using Mineria.GUI;

namespace GameHost.GUI.Dialog {
	public partial class WebDialog {
		private sealed partial class BackActionState
		{
			internal IHostedDialog Reopen(IHostingDialog host, IHostedDialog argument) {
				return UIDialog.CreateDialog<WebDialog>(host, "WebPopup", Url);
			}
		}
	}
}
