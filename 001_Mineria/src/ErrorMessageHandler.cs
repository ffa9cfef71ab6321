/*
 * Listens to BillingService purchase results for the object's lifetime. Each result goes to
 * ShowError with a callback that closes any open ItemPackageDialog. ShowError wraps the result and
 * callback in an ErrorContext. A non-empty message is shown in a MessageBox and the callback runs
 * at once. When the message is empty and a ResourceCatalog is current, it looks up the product's
 * package and sends a request whose response goes to ResourceLookup.OnSyncResponse. In every other
 * case the callback runs directly.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

public sealed partial class ErrorMessageHandler : DisposableObject {

#region Fields

static Action _closePackageDialog;

#endregion

#region Constructors

public ErrorMessageHandler() {
    BillingService.GetInstance().AddPurchaseListener(new BillingService.PurchaseListener(_OnPurchase));
}

#endregion

#region Methods

protected override void _DisposeInternal() {
    // A freshly built delegate to the same instance method on the same target compares equal, so
    // this removes the listener added in the constructor.
    BillingService.GetInstance().RemovePurchaseListener(new BillingService.PurchaseListener(_OnPurchase));
}

public static void ShowError(BillingService.PurchaseResult result, Action onFinished) {
    ErrorContext context = new ErrorContext();
    context.errorInfo = result;
    context.onFinished = onFinished;
    // A successful result has its Message replaced by a localized text. It takes the MessageBox
    // branch unless that text is empty.
    if (context.errorInfo.IsSuccess) {
        context.errorInfo.Message = Localization.Get(StringTable.Get2(1990699294));
    }
    if (string.IsNullOrEmpty(context.errorInfo.Message)) {
        if (ResourceCatalog.Current != null) {
            ResourceLookup lookup = new ResourceLookup();
            lookup.errorContext = context;
            // PlayerPrefs returns -1 when no value is stored under the key, and that -1 then goes
            // to both FindPackage and the request's offset.
            int offset = PlayerPrefs.GetInt(StringTable.Get2(1990703499), -1);
            lookup.resourceEntry = ResourceCatalog.Current.FindPackage(context.errorInfo.ProductId, offset);
            if (lookup.resourceEntry != null) {
                ResourceRequest request = new ResourceRequest();
                GuildSearchRequest data = new GuildSearchRequest();
                data.count = context.errorInfo.ResultCode;
                data.keyword = context.errorInfo.JsonData;
                data.offset = offset;
                // ShowError does not invoke onFinished on this path; the context rides along in
                // lookup.errorContext to the response handler.
                request.Send(data).SetMainThreadHandler(new RequestBase<GuildSearchRequest, SyncResponse>.ResponseHandler(lookup.OnSyncResponse));
            }
            else if (context.onFinished != null) {
                context.onFinished();
            }
        }
        else if (context.onFinished != null) {
            context.onFinished();
        }
    }
    else {
        MessageBox.Show(context.errorInfo.Message);
        if (context.onFinished != null) {
            context.onFinished();
        }
    }
}

#endregion

#region Event Handlers

void _OnPurchase(BillingService.PurchaseResult result) {
    // The static delegate is created on the first purchase and reused afterwards.
    if (_closePackageDialog == null) {
        _closePackageDialog = _ClosePackageDialog;
    }
    ShowError(result, _closePackageDialog);
}

static void _ClosePackageDialog() {
    UIDialog.CloseDialogOfType(typeof(GameHost.GUI.Dialog.ItemPackageDialog));
}

#endregion

#region Nested Types

sealed partial class ResourceLookup {
    internal ItemPackage  resourceEntry;
    internal ErrorContext errorContext;
}

sealed class ErrorContext {
    internal BillingService.PurchaseResult errorInfo;
    internal Action                        onFinished;
}

#endregion

}
