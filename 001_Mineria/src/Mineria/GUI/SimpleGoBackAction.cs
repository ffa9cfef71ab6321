/*
 * Adapts a delegate into a back action. GoBack forwards the host and previous dialog to the
 * handler, and DialogType reports the type given at construction.
 */
using System;

namespace Mineria.GUI
{
	public class SimpleGoBackAction : IDisposable, IHostedDialogBackAction
	{
		public delegate IHostedDialog CreateHostedDialogHandler(IHostingDialog host, IHostedDialog preHostedDialog);
		
		private CreateHostedDialogHandler _handler;
		
		
		private System.Type _dialogType;
		
		
		
		public SimpleGoBackAction(CreateHostedDialogHandler handler, System.Type dialogType)
		{
			_handler = handler;
			_dialogType = dialogType;
		}
		
		
		
        public IHostedDialog GoBack(IHostingDialog host, IHostedDialog preHostedDialog)
        {
			// After Dispose the handler is null, so this must not be called then.
			return _handler.Invoke(host, preHostedDialog);
		}
		
		
		
		public System.Type DialogType
		{
			get
			{
				return _dialogType;
			}
		}


		public void Dispose()
		{
			_handler = null;
			_dialogType = null;
		}
    }
}
