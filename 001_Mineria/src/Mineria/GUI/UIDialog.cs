/*
 * Opens UI dialogs from prefabs as children of a parent object, keeps the open ones in one shared,
 * lazily created stack ordered by local z, and closes them by tap, back button, type or full
 * clear. A CreateDialog overload calls _CreateDialog to instantiate the prefab and apply defaults,
 * optionally records a hosting dialog, then calls _InvokeInitializeDialog. That method reflects
 * into the subclass's _InitializeDialog and, for dialogs not hosted by another, sets z, panel
 * depth, stack entry, position, shadow, screen effect and intro animation. Disposing runs the
 * subclass close hooks, fires the closed event, leaves the stack and destroys the object. The
 * nested stack also hooks touch gestures so a touch outside light-dismiss dialogs closes the
 * topmost layer of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

using Mineria.Data;
using Mineria.HumanInput;

namespace Mineria.GUI {

  public class UIDialog : DisposableObject, IComparable<UIDialog> {

    public enum DefaultPosition {
      None,
      Upper,
      Center
    }

    public enum FullScreenEffect {
      Disabled,
      Blur,
      BottomHalf
    }

    public interface IFullScreenEffect {
      FullScreenEffect Effect { get; set; }
    }

    public enum AnimationType {
      None,
      Expand,
      SlideLeft,
      SlideRight,
      SlideUp,
      SlideDown,
      FadeIn
    }

    public enum BackgroundMode {
      Touchable,
      LightDismiss,
      Blocked,
      BlockedAndTapToDismiss,
      BlockedAndTopLevel
    }

    // Public properties
    private static IFullScreenEffect ScreenEffect {
      // Null when the current scene does not implement IFullScreenEffect, in which case dialogs
      // neither set nor clear a screen effect.
      get { return SceneManager.CurrentScene as IFullScreenEffect; }
    }

    /// <summary>
    /// Copied into each new dialog's _shadowPrefab by _CreateDialog; null or empty means Blocked
    /// dialogs get no shadow object.
    /// </summary>
    public static string DialogShadowPrefabPath { get; set; }
    /// <summary>
    /// When true the static HandleBackButton reports false without asking any dialog.
    /// </summary>
    public static bool DisableBackButton { get; set; }

    public IHostingDialog Host { get { return _host; } }
    public GameObject Shadow { get { return _shadow; } }
    public GameObject DialogObject { get { return _gameObject; } }
    public GameObject Parent { get { return _parent; } }
    /// <summary>
    /// Zero until a LightDismiss dialog is added to the stack, which then assigns one above the
    /// current top layer.
    /// </summary>
    public int LightDismissLayer { get { return _lightDismissLayer; } }

    // Public methods

    public void CloseDialog() {
      // A dialog counts as hosted only if a host was given and it implements IHostedDialog; such a
      // dialog is closed through its host, any other is disposed directly.
      if (_host != null && this is IHostedDialog) {
        _host.CloseHostedDialog(this as IHostedDialog);
      } else {
        Dispose();
      }
    }

    public GameObject GetChildObject(string name) {
      return DialogObject.FindChildByName(name);
    }

    public T GetChildComponent<T>(string name) where T:Component {
      return DialogObject.FindChildComponentByName<T>(name);
    }

    /// <summary>
    /// Returns null when no child has that name, so callers must check before attaching handlers.
    /// </summary>
    public UIEventListener GetEventListner(string component) {
      UIEventListener listener = null;
      GameObject obj = GetChildObject(component);
      if (obj != null) {
        listener = UIEventListener.Get(obj);
      }
      return listener;
    }

    public event OnDialogClosedHandler OnDialogClosed {
      add { _onDialogClosedEvent.Register(value); }
      remove { _onDialogClosedEvent.Unregister(value); }
    }

    /// <summary>
    /// Uses the dialog's own UIPanel as the reference depth; does nothing if the dialog root has no
    /// panel.
    /// </summary>
    public void AdjustPanelDepth(GameObject parent) {
      UIPanel panel = this.DialogObject.GetComponent<UIPanel>();
      if (panel != null) {
        AdjustPanelDepth(panel, parent);
      }
    }

    // Public static methods

    public static void AdjustPanelDepth(UIPanel panel, GameObject parent) {
      UIPanel engineButtonPanel = parent.GetComponent<UIPanel>();
      if (engineButtonPanel != null && engineButtonPanel.depth < panel.depth) {
        engineButtonPanel.depth = panel.depth + Math.Min(engineButtonPanel.depth, DIALOG_DEPTH_PER_LAYER-1);
      }
      UIPanel[] childPanels = parent.GetComponentsInChildren<UIPanel>();
      if (childPanels != null) {
        for (int i=0; i<childPanels.Length; i++) {
          if (childPanels[i].depth < panel.depth) {
            childPanels[i].depth = panel.depth + Math.Min(childPanels[i].depth, DIALOG_DEPTH_PER_LAYER-1);
          }
        }
      }
    }

    public static bool HandleBackButton() {
      // Asks the dialog with the most negative z, which is the most recently opened stacked
      // dialog, whether it handled the press.
      return DisableBackButton ? false : s_stack.HandleBackButton();
    }

    public static void ClearAllDialogs() {
      // Each closed dialog is routed through CloseDialog, so hosted ones go to their host.
      s_stack.Clear();
    }

    public static void ClearLightDismissDialogs() {
      s_stack.ClearLightDismiss();
    }

    /// <summary>
    /// Matches the exact runtime type, or any implementer when the type is an interface, and also
    /// asks hosting dialogs that don't match to close hosted dialogs of that type.
    /// </summary>
    public static void CloseDialogOfType(Type type) {
      s_stack.CloseDialogOfType(type);
    }

    /// <summary>
    /// Exact runtime type match only; subclasses of the type are not found.
    /// </summary>
    public static UIDialog GetFirstDialogOfType(Type type) {
      return s_stack.GetFirstDialogOfType(type);
    }

    /// <summary>
    /// The open dialog of the type, or a new one from the prefab named after the type.
    /// </summary>
    public static T OpenDialogOfType<T>() where T: UIDialog, new() {
      // Reuses an open dialog of exactly type T; otherwise creates one parented to
      // DialogRoot.kiu() from the prefab path equal to T's simple name, with no initialize
      // arguments.
      T dialog = GetFirstDialogOfType(typeof(T)) as T;
      // When a new dialog is created, its _InitializeDialog must take no arguments, because none
      // are passed here.
      return (dialog != null) ? dialog : CreateDialog<T>(DialogRoot.kiu(), typeof(T).Name);
    }

    public static void RegisterDialogCreatedCallback(Callback<UIDialog> action) {
      // Callbacks run at the end of every _InvokeInitializeDialog, after the dialog is fully set
      // up and, if not hosted, already in the stack.
      s_stack.OnDialogCreated += action;
    }

    public static void UnregisterDialogCreatedCallback(Callback<UIDialog> action) {
      s_stack.OnDialogCreated -= action;
    }

    // CreateDialog with hosting dialog
    public static T CreateDialog<T>(IHostingDialog host, string path) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      // The host is set before initialization so _InvokeInitializeDialog can see that the dialog
      // is hosted and skip stacking, depth, positioning, shadow, effect and animation.
      dialog._host = host;
      dialog._InvokeInitializeDialog();
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4, object arg5) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
      return dialog;
    }

    public static T CreateDialog<T>(IHostingDialog host, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9, object arg10) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(host.Dialog.DialogObject, path);
      dialog._host = host;
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10);
      return dialog;
    }

    // CreateDialog with normal parent
    public static T CreateDialog<T>(GameObject parent, string path) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog();
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4, object arg5) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
      return dialog;
    }

    public static T CreateDialog<T>(GameObject parent, string path, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9, object arg10) where T: UIDialog, new() {
      T dialog = _CreateDialog<T>(parent, path);
      dialog._InvokeInitializeDialog(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10);
      return dialog;
    }

    // Protected methods

    protected override void _DisposeInternal() {
      // The null check makes a second dispose a no-op, since _gameObject is cleared below.
      if (_gameObject != null) {
        _BeforeCloseDialog();
        // Listeners run while the dialog is still in the stack and its object still exists.
        _onDialogClosedEvent.Invoke(this);
        // Removed before the object is destroyed, since the stack's z lookups and full-screen
        // checks read each entry's DialogObject.
        s_stack.Remove(this);
        _onDialogClosedEvent.Dispose();
        _DestroyDialog();
        NGUITools.DestroyImmediate(_gameObject);
        _gameObject = null;
        _parent = null;
        // Runs after removal so only the remaining dialogs decide whether the scene effect stays
        // on.
        _CheckFullScreenEffect();
        // Lets assets that only the destroyed prefab used be released.
        Resources.UnloadUnusedAssets();
      }
    }

    int IComparable<UIDialog>.CompareTo(UIDialog dialog) {
      // Sorting with this puts the most negative z, the newest stacked dialog, at index 0 and the
      // oldest at the end.
      return _gameObject.transform.localPosition.z.CompareTo(dialog._gameObject.transform.localPosition.z);
    }

    // Private methods

    public class UIDialogStack {

      // Constructors

      public UIDialogStack() {
        _stack = new List<UIDialog>();
        _isLightDismiss = false;

        // The three handlers are registered with priority int.MaxValue and also told to receive
        // events coming from UI, so touches that land on widgets still reach the light-dismiss
        // logic.
        TouchGestureListener.RegisterDragHandler(int.MaxValue, new TouchGestureListener.DragHandler(_DragHandler));
        TouchGestureListener.RegisterPinchHandler(int.MaxValue, new TouchGestureListener.PinchHandler(_PinchHandler));
        TouchGestureListener.RegisterTapHandler(int.MaxValue, new TouchGestureListener.TapHandler(_TapHandler));
        TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.DragHandler(_DragHandler), true);
        TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.PinchHandler(_PinchHandler), true);
        TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.TapHandler(_TapHandler), true);
      }

      // Public properties

      public event Callback<UIDialog> OnDialogCreated {
        add { _OnDialogCreated.Register(value); }
        remove { _OnDialogCreated.Unregister(value); }
      }

      // Public methods

      public void InvokeOnDialogCreated(UIDialog dialog) {
        _OnDialogCreated.Invoke(dialog);
      }

      // Properties

      public bool HasFullScreenEffect {
        // True as soon as any stacked dialog asks for a screen effect other than Disabled.
        get {
          bool hasEffect = false;
          for (int i=0; i<_stack.Count && !hasEffect; i++) {
            hasEffect = (_stack[i]._fullScreenEffect != FullScreenEffect.Disabled);
          }
          return hasEffect;
        }
      }

      public bool HasLightDismiss {
        get {
          bool hasLightDismiss = false;
          for (int i=0; i<_stack.Count && !hasLightDismiss; i++) {
            hasLightDismiss = (_stack[i]._backgroundMode == UIDialog.BackgroundMode.LightDismiss);
          }
          return hasLightDismiss;
        }
      }

      /// <summary>
      /// Starts at 0, so the result is never above 0; with dialogs at z -2 and -4 it returns -4.
      /// </summary>
      public float SmallestZOrder {
        get {
          float zOrder = 0.0f;
          for (int i=0; i<_stack.Count; i++) {
            zOrder = Math.Min(zOrder, _stack[i].DialogObject.transform.localPosition.z);
          }
          return zOrder;
        }
      }

      /// <summary>
      /// Highest layer among LightDismiss dialogs, or 0 when there are none.
      /// </summary>
      public int TopLightDismissLayer {
        get {
          int layer = 0;
          for (int i = 0; i < _stack.Count; i++) {
            if (_stack[i]._backgroundMode == UIDialog.BackgroundMode.LightDismiss) {
              layer = Math.Max(layer, _stack[i]._lightDismissLayer);
            }
          }
          return layer;
        }
      }

      // Methods

      public bool HandleBackButton() {
        bool handled = false;

        if (_stack.Count > 0) {
          // Locate the deepest dialog
          UIDialog deepestDialog = _stack[0];
          for (int i = 1; i < _stack.Count; ++i) {
            Vector3 pos = _stack[i].DialogObject.transform.localPosition;
            if (pos.z < deepestDialog.DialogObject.transform.localPosition.z) {
              deepestDialog = _stack[i];
            }
          }

          // The chosen dialog's override decides; the base version closes itself and reports
          // handled.
          handled = deepestDialog._OnBackButtonPressed();
        }

        return handled;
      }

      /// <summary>
      /// Dialogs are added only by _InvokeInitializeDialog, after their z is set, so the sort
      /// places them correctly.
      /// </summary>
      public void Add(UIDialog dialog) {
        switch (dialog._backgroundMode) {
          case BackgroundMode.LightDismiss:
            // Set the dialog's light dismiss level only if it's not already set
            if (dialog._lightDismissLayer == 0) {
              // With LightDismiss dialogs already on layers 1 and 2, the new one gets layer 3; a
              // subclass that set a non-zero layer keeps it.
              dialog._lightDismissLayer = TopLightDismissLayer + 1;
            }
            break;
        }

        _stack.Add(dialog);
        // Re-sorts by z after each insert, keeping index 0 as the lowest z.
        _stack.Sort();
      }

      public void Remove(UIDialog dialog) {
        _stack.Remove(dialog);
      }

      public void Clear() {
        // Works from a copy and empties the list first, because closing a dialog removes it from
        // _stack while the loop runs.
        List<UIDialog> dialogs = new List<UIDialog>();
        dialogs.AddRange(_stack);
        _stack.Clear();
        for (int i=0; i<dialogs.Count; ++i) {
          dialogs[i].CloseDialog();
        }
      }

      public void ClearLightDismiss() {
        // Collected first for the same reason: each close removes its dialog from _stack.
        List<UIDialog> dialogs = new List<UIDialog>();
        for (int i=0; i<_stack.Count; i++) {
          if (_stack[i]._backgroundMode == UIDialog.BackgroundMode.LightDismiss) {
            dialogs.Add(_stack[i]);
          }
        }
        for (int i=0; i<dialogs.Count; ++i) {
          dialogs[i].CloseDialog();
        }
      }

      public UIDialog GetFirstDialogOfType(Type type) {
        UIDialog foundDialog = null;
        // Walks from the end, so among several dialogs of the type it returns the one with the
        // highest z, the earliest opened.
        for (int i=_stack.Count; i>0; i--) {
          if (_stack[i-1].GetType().Equals(type)) {
            foundDialog = _stack[i-1];
            break;
          }
        }
        return foundDialog;
      }

      public void CloseDialogOfType(Type type) {
        List<UIDialog> removelist = new List<UIDialog>();
        List<IHostingDialog> hlist = new List<IHostingDialog>();

        // Get the list of dialogs to close
        for (int i=0; i<_stack.Count; i++) {
          if (_stack[i].GetType().Equals(type)) {
            removelist.Add(_stack[i]);
          } else if (type.IsInterface && type.IsAssignableFrom(_stack[i].GetType())) {
            removelist.Add(_stack[i]);
          } else if (_stack[i] is IHostingDialog) {
            hlist.Add(_stack[i] as IHostingDialog);
          }
        }

        // Close the dialogs
        for (int i=0; i<removelist.Count; i++) {
          removelist[i].CloseDialog();
        }

        // Check within the hosting dialogs
        for (int i=0; i<hlist.Count; i++) {
          hlist[i].CloseHostedDialogOfType(type);
        }
      }

      // Private methods

      private bool _DragHandler(TouchGesturePhase phase, Vector3 p1, Vector3 p2) {
        // At Start the flag is set only if a dismiss happened and light-dismiss dialogs still
        // remain; it stays set for the rest of the gesture and is cleared at Stop. The returned
        // flag reports whether the gesture is part of a light dismiss.
        switch (phase) {
        case TouchGesturePhase.Start:
          if (_TriggerLightDismiss(p1)) {
            _isLightDismiss = HasLightDismiss;
          }
          break;
        case TouchGesturePhase.Stop:
          _isLightDismiss = false;
          break;
        }
        return _isLightDismiss;
      }

      private bool _PinchHandler(TouchGesturePhase phase, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
        switch (phase) {
        case TouchGesturePhase.Start:
          // The second touch is tested only if the first closed nothing.
          if (_TriggerLightDismiss(p1) || _TriggerLightDismiss(p2)) {
            _isLightDismiss = HasLightDismiss;
          }
          break;
        case TouchGesturePhase.Stop:
          _isLightDismiss = false;
          break;
        }
        return _isLightDismiss;
      }

      /// <summary>
      /// A tap reports true only while a drag or pinch started a light dismiss that left
      /// light-dismiss dialogs open.
      /// </summary>
      private bool _TapHandler(Vector3 position) {
        if (_isLightDismiss) {
          return true;
        }
        return false;
      }

      /// <summary>
      /// Closes light-dismiss dialogs that sit above the touched point and reports whether any were
      /// closed. Nothing happens when no LightDismiss dialog is open.
      /// </summary>
      private bool _TriggerLightDismiss(Vector3 tapPosition) {
        bool trigger = false;

        if (HasLightDismiss) {
          // Determine the Light Dismiss context
          int contextLightDismissLayer = 0;
          // Stays 0, and the layer stays 0, when the touch hits no dialog, so then every dialog
          // with negative z counts as above the context.
          float contextLowestZ = 0;
          GameObject tappedObject = UIControl.GetUIObjectUnderTap(tapPosition);
          if (tappedObject != null) {
            for (int i=0; i<_stack.Count; i++) {
              if (_stack[i].DialogObject.Contains(tappedObject)) {
                // The context is the deepest dialog containing the touched object; only dialogs
                // with lower z can be dismissed.
                contextLowestZ = Math.Min(contextLowestZ, _stack[i].DialogObject.transform.localPosition.z);
                if ((_stack[i]._backgroundMode == BackgroundMode.LightDismiss) && (!_stack[i]._ignoreLightDismissLayer)) {
                  contextLightDismissLayer = Math.Max(contextLightDismissLayer, _stack[i].LightDismissLayer);
                }
              }
            }
          }

          // Dismiss one layer above the context
          List<UIDialog> dialogsToDismiss = new List<UIDialog>();
          // Only the highest layer found above the context is closed, and never a layer below
          // context + 1. Touching outside all dialogs with LightDismiss layers 1 at z -2 and 2 at
          // z -4 closes just layer 2; touching inside the layer-1 dialog also closes only layer 2.
          int topLightDismissLayer = contextLightDismissLayer + 1;
          for (int i=0; i<_stack.Count; i++) {
            if (_stack[i].DialogObject.transform.localPosition.z < contextLowestZ) {
              if (_stack[i]._backgroundMode == BackgroundMode.LightDismiss && (!_stack[i]._ignoreLightDismissLayer)) {
                if (_stack[i].LightDismissLayer > topLightDismissLayer) {
                  topLightDismissLayer = _stack[i].LightDismissLayer;
                  dialogsToDismiss.Clear();
                }
                if (_stack[i].LightDismissLayer == topLightDismissLayer) {
                  dialogsToDismiss.Add(_stack[i]);
                }
              }
            }
          }
          
          // If any dialogs were marked for light dismiss, close them
          
          for (int i = 0; i < _stack.Count; ++i) {
            // LightDismiss dialogs that ignore layers are added on every check that runs, wherever
            // the touch lands, including inside them.
            if (_stack[i]._backgroundMode == BackgroundMode.LightDismiss && _stack[i]._ignoreLightDismissLayer) {
              dialogsToDismiss.Add(_stack[i]);
            }
          }
          
          trigger = dialogsToDismiss.Count > 0;
          for (int i=0; i<dialogsToDismiss.Count; i++) {
            dialogsToDismiss[i].CloseDialog();
          }
        }

        return trigger;
      }
      
      // Private members

      private List<UIDialog> _stack;
      private bool _isLightDismiss;

      private Mineria.Data.DisposableEvent _OnDialogCreated = new Mineria.Data.DisposableEvent();
    }

    // This constructor is required for CreateDialog
    public UIDialog() {}

    // Internal methods

    private static void _CheckFullScreenEffect() {
      if (ScreenEffect != null && !s_stack.HasFullScreenEffect) {
        // Only turns the effect off; a remaining dialog's effect is not reapplied here.
        ScreenEffect.Effect = FullScreenEffect.Disabled;
      }
    }

    // Private methods

    private static T _CreateDialog<T>(GameObject parent, string path) where T: UIDialog, new() {
      // Needs the public parameterless constructor, which is why it exists.
      T dialog = new T();
      dialog._parent = parent;
      // The prefab at path becomes a child of parent; the dialog's local position starts as the
      // prefab's.
      dialog._gameObject = ReferenceUtil.AddChildComponent(path, parent);

      // These defaults are set before _InitializeDialog runs, so a subclass overrides them there
      // and _InvokeInitializeDialog reads the final values afterward.
      dialog._animation = AnimationType.None;
      dialog._backgroundMode = BackgroundMode.Blocked;
      dialog._fullScreenEffect = FullScreenEffect.Disabled;
      dialog._shadowPrefab = DialogShadowPrefabPath;
      dialog._lightDismissLayer = 0;
      dialog._position = DefaultPosition.None;
      // The y component is the top margin that _CalculateDefaultPositionOffset keeps the dialog's
      // top edge under.
      dialog._margin = new Vector4(0, 160, 0, 0);

      return dialog;
    }

    private void _InvokeInitializeDialog(params object[] args) {
      // Non-hosted dialogs are placed 2 units below the lowest z in the stack, so the newest is
      // always in front; with dialogs at z -2 and -4 the new one goes to -6.
      if (_host == null || !(this is IHostedDialog)) {
        Vector3 pos = DialogObject.transform.localPosition;
        pos.z = s_stack.SmallestZOrder - 2.0f;
        DialogObject.transform.localPosition = pos;
      }

      Type type = GetType();
      // Searches non-public instance methods, which include a subclass's protected or private
      // _InitializeDialog and the protected base one.
      MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic);
      for (int i=0; i<methods.Length; i++) {
        if (methods[i].Name == "_InitializeDialog") {
          // Only the first method with this name found is invoked; overloads are not chosen by
          // argument count, and a count or type mismatch makes Invoke throw.
          methods[i].Invoke(this, args);
          break;
        }
      }

      if (_host == null || !(this is IHostedDialog)) {
        Vector3 pos = DialogObject.transform.localPosition;
        UIPanel panel = DialogObject.GetComponent<UIPanel>();
        if (panel != null) {
          switch (_backgroundMode) {
          case BackgroundMode.BlockedAndTopLevel:
            panel.depth = 5000;
            break;
          default:
            // The integer part of |z| is multiplied by 10, so z -6 gives depth 60 and each stacked
            // dialog gets its own band of 10.
            panel.depth = (int) Mathf.Abs(pos.z) * DIALOG_DEPTH_PER_LAYER;
            break;
          }
          // reset children dialog panel depth
          UIPanel[] childPanels = DialogObject.GetComponentsInChildren<UIPanel>();
          if (childPanels != null) {
            foreach (UIPanel childPanel in childPanels) {
              if (childPanel != panel) {
                // Keeps nested panels inside the dialog's band: with depth 60 a child panel at 3
                // becomes 63 and any at 9 or more becomes 69.
                childPanel.depth = panel.depth + Math.Min(childPanel.depth, DIALOG_DEPTH_PER_LAYER-1);
              }
            }
          }
        }

        // Added after z and depth are final and before positioning, so the sort uses the z set
        // above.
        s_stack.Add(this);

        pos = _gameObject.transform.localPosition;
        switch (_position) {
        case DefaultPosition.Upper:
          // Targets a point one sixth of the UI height above center; the offset is applied only if
          // it moves the dialog up.
          Vector3 offset = _CalculateDefaultPositionOffset(new Vector2(0, StorageHelper.GetUiSize().y / 6.0f));
          if (offset.y > 0) {
            DialogObject.transform.localPosition += offset;
          }
          break;
        case DefaultPosition.Center:
          DialogObject.transform.localPosition += _CalculateDefaultPositionOffset(Vector2.zero);
          break;
        }

        switch (_backgroundMode) {
        case BackgroundMode.Blocked:
        case BackgroundMode.BlockedAndTopLevel:
          // Touchable and LightDismiss dialogs get no shadow; the blocked modes get one only if a
          // shadow prefab path is set.
          if (!string.IsNullOrEmpty(_shadowPrefab)) {
            _shadow = ReferenceUtil.AddChildComponent(_shadowPrefab, _gameObject);
          }
          break;
        case BackgroundMode.BlockedAndTapToDismiss:
          if (!string.IsNullOrEmpty(_shadowPrefab)) {
            _shadow = ReferenceUtil.AddChildComponent(_shadowPrefab, _gameObject);
            if (_shadow != null) {
              // Clicking the shadow closes the dialog, routed through the host when hosted.
              _shadow.GetEventListener().onClick = delegate(GameObject g) {
                CloseDialog();
              };
            }
          }
          break;
        }

        if (ScreenEffect != null) {
          // Blur wins over BottomHalf: Disabled takes the dialog's effect, BottomHalf is replaced
          // only by Blur, and an existing Blur is kept.
          switch (ScreenEffect.Effect) {
          case FullScreenEffect.Disabled:
            ScreenEffect.Effect = _fullScreenEffect;
            break;
          case FullScreenEffect.BottomHalf:
            if (_fullScreenEffect == FullScreenEffect.Blur) {
              ScreenEffect.Effect = _fullScreenEffect;
            }
            break;
          }
        }
          
        pos = _gameObject.transform.localPosition;
        // Each slide starts one screen width or height off to one side and tweens back to the
        // final position over 0.2 seconds; SlideLeft enters from the right.
        switch (_animation) {
        case AnimationType.SlideLeft:
          _gameObject.transform.localPosition = new Vector3(Screen.width, pos.y, pos.z);
          TweenPosition.Begin(_gameObject, 0.2f, pos);
          break;
        case AnimationType.SlideRight:
          _gameObject.transform.localPosition = new Vector3(-Screen.width, pos.y, pos.z);
          TweenPosition.Begin(_gameObject, 0.2f, pos);
          break;
        case AnimationType.SlideUp:
          _gameObject.transform.localPosition = new Vector3(pos.x, -Screen.height, pos.z);
          TweenPosition.Begin(_gameObject, 0.2f, pos);
          break;
        case AnimationType.SlideDown:
          _gameObject.transform.localPosition = new Vector3(pos.x, Screen.height, pos.z);
          TweenPosition.Begin(_gameObject, 0.2f, pos);
          break;
        case AnimationType.Expand:
          _gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
          TweenScale.Begin(_gameObject, 0.2f, new Vector3(1, 1, 1)).method = UITweener.Method.EaseInOut;
          break;
        case AnimationType.FadeIn:
          TweenAlpha tween = TweenAlpha.Begin(_gameObject, 0.2f, 1.0f);
          tween.from = 0;
          break;
        }
      }

      // Runs for hosted dialogs too, refreshing anchors of the whole new hierarchy.
      UiRefresh.UpdateAnchorsRecursive(DialogObject, UIRect.AnchorUpdate.OnEnable);
      s_stack.InvokeOnDialogCreated(this);
    }

    /// <summary>
    /// Returns the move that puts the dialog's widget bounds center on target, limited so its top
    /// edge stays at least _margin.y below the top of the UI. With UI height 1280, margin 160,
    /// target y 213.3, and bounds center 0 with max.y 400, the raw offset 213.3 would put the top
    /// at 613.3, above 480, so it becomes 80.
    /// </summary>
    private Vector3 _CalculateDefaultPositionOffset(Vector2 target) {
      // Anchors are reset first so the measured bounds are not pulled by anchoring.
      UiRefresh.ResetAnchorsRecursive(DialogObject);
      Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(DialogObject.transform.parent, DialogObject.transform);

      Vector3 offset = new Vector3(target.x - bounds.center.x, target.y - bounds.center.y, 0.0f);

      Vector2 screenSize = StorageHelper.GetUiSize();

      Vector3 max = bounds.max;
      // Only the top edge is clamped; the offset can become negative, which the Upper case then
      // discards.
      if (max.y + offset.y > screenSize.y / 2 - _margin.y) {
        offset.y = screenSize.y / 2 - _margin.y - bounds.max.y;
      }

      return offset;
    }

    /// <summary>
    /// Subclasses replace this, with or without parameters, to set up widgets and the protected
    /// settings; it is found by name through reflection.
    /// </summary>
    protected virtual void _InitializeDialog() {}
    public virtual Type DialogType { get { return GetType(); } }
    /// <summary>
    /// Runs first during dispose, before listeners are told and while the object still exists.
    /// </summary>
    protected virtual void _BeforeCloseDialog() {}
    /// <summary>
    /// Runs after the dialog has left the stack but before its object is destroyed.
    /// </summary>
    protected virtual void _DestroyDialog() {}

    /// <summary>
    /// Called for the lowest-z dialog when back is pressed; returning false lets the caller treat
    /// the press as not handled.
    /// </summary>
    protected virtual bool _OnBackButtonPressed() {
      CloseDialog();
      return true;
    }

    public delegate void OnDialogClosedHandler(UIDialog inst);

    /// <summary>
    /// Depth units per z unit of a stacked dialog; child panels are offset by at most one less than
    /// this.
    /// </summary>
    private const int DIALOG_DEPTH_PER_LAYER = 10;

    private static UIDialogStack s_stack_instance = null;
    private static UIDialogStack s_stack {
      get {
        // Double-checked creation, so the stack and its gesture handler registration happen once.
        if (s_stack_instance == null) {
          lock(s_stack_lock) {
            if (s_stack_instance == null) {
              s_stack_instance = new UIDialogStack();
            }
          }
        }

        return s_stack_instance;
      }
    }
    private static object s_stack_lock = new object();

    protected AnimationType _animation;
    protected BackgroundMode _backgroundMode;

    protected FullScreenEffect _fullScreenEffect;

    protected string _shadowPrefab;
    protected DefaultPosition _position;
    protected Vector4 _margin;

    /// <summary>
    /// When set on a LightDismiss dialog, it is closed on any light-dismiss touch check and adds
    /// nothing to the layer context.
    /// </summary>
    protected bool _ignoreLightDismissLayer;
    
    /// <summary>
    /// Null for dialogs created with a plain parent.
    /// </summary>
    protected IHostingDialog _host;

    private DisposableEvent _onDialogClosedEvent = new DisposableEvent();

    private GameObject _shadow;
    private GameObject _gameObject;
    private GameObject _parent;

    /// <summary>
    /// 0 means unassigned; the stack assigns a layer when a LightDismiss dialog is added.
    /// </summary>
    protected int _lightDismissLayer;
  }

}
