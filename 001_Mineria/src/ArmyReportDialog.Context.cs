public sealed partial class ArmyReportDialog {
    private sealed partial class ReportDialogContext {
        internal void OnCloseClicked(UnityEngine.GameObject go) {
            owner.CloseDialog();
        }

        /// <summary>
        /// Slides the panel in from past the left edge until its left side meets the screen edge.
        /// </summary>
        internal void AfterLayout() {
            TweenPosition.Begin(owner.DialogObject, 0.2f, new UnityEngine.Vector3(viewportSize.x / -2f + ((UIWidget)backgroundSprite).width / 2, 0f, owner.DialogObject.transform.localPosition.z));
        }
    }
}
