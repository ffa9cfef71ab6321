/*
 * Turns each frame's touch or left-mouse input into drag, pinch, tap and scroll-wheel events and
 * delivers them to handlers in priority order. A singleton is created on first access, and its
 * Update calls _UpdateTouchState. That method collects the live touches (the mouse becomes one
 * touch with FingerId -1), switches the frame rate, and passes the list to _ProcessTouchInput.
 * _ProcessTouchInput moves _mode between None, Drag and Pinch and calls the start, progress and
 * stop helpers. Those helpers record the start and latest TouchData of up to two fingers and call
 * handlers from highest priority down, stopping at the first that returns true. The same
 * _lastInputTime that any input refreshes also drives idle detection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Utils;
using Mineria.GUI;

namespace Mineria.HumanInput
{
	public class TouchGestureListener : MonoBehaviour
	{
		/// <summary>
		/// Pairs a handler with its sort priority and its UI flag. AcceptEventFromUI starts false,
		/// so a new handler ignores gestures that began over UI until ListenToEventsFromUI sets it.
		/// </summary>
		private class HandlerContainer<T>
		{
			public int  Priority;
			public bool AcceptEventFromUI;
			public T    Handler;
		}
		
		/// <summary>
		/// A handler that returns true consumes the event, so handlers of lower priority are not
		/// called for it.
		/// </summary>
		public delegate bool DragHandler (TouchGesturePhase phase, Vector3 fromPos, Vector3 toPos);
		public delegate bool PinchHandler (TouchGesturePhase phase, Vector3 fromPos1, Vector3 fromPos2, Vector3 toPos1, Vector3 toPos2);
		public delegate bool ScrollWheelHandler (float delta);
		public delegate bool TapHandler (Vector3 pos);
		private enum TouchDevice { Finger, Mouse }
		private enum TouchMode { None, Drag, Pinch }
		/// <summary>
		/// FingerId is the touch's finger id, or -1 for the mouse. Touches never set Device, so it
		/// stays at its default, Finger.
		/// </summary>
		private class TouchData
		{
			public int          FingerId;
			public TouchDevice  Device;
			public Vector3      Position;
		}
		
		private static object            s_lock = new object();
		private static TouchGestureListener s_instance;
		// Private Constructor
		private TouchGestureListener () 
		{
			_isEnabled = true;
			_fManualIdleDetection = false;
			_isGestureStartFromUI = false;
			_isMultiTouchGesture = false;
			
			_maxTapRange = MAX_TAP_RANGE;
			_moveRange = 0;
			
			_mode = TouchMode.None;
			
			_rgTapHandler = new List<HandlerContainer <TapHandler>>();
			_rgDragHandler = new List<HandlerContainer <DragHandler>>();
			_rgPinchHandler = new List<HandlerContainer <PinchHandler>>();
			_rgScrollWheelHandler = new List<HandlerContainer <ScrollWheelHandler>>();
		}
		
		/// <summary>
		/// Disabling clears the gesture state without sending Stop to handlers, so a drag or pinch
		/// in progress ends without notice.
		/// </summary>
		public static bool IsEnabled
		{
			get { return Instance != null && Instance._isEnabled; }
			set {
				if (Instance != null) {
					Instance._isEnabled = value;
					if (!Instance._isEnabled) {
						Instance._mode = TouchMode.None;
						Instance._isGestureStartFromUI = false;
						Instance._isMultiTouchGesture = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Seconds without input before the idle callback fires.
		/// </summary>
		public static float IdleThreshold
		{
			get { return Instance._idleThreadshold; }
			set { Instance._idleThreadshold = value; }
		}
		
		public static Action IdleCallback
		{
			set { Instance._idleCallback = value; }
		}
		
		/// <summary>
		/// When true, Update no longer checks idleness, and callers must call DetectUserIdle
		/// themselves.
		/// </summary>
		public static bool ManualIdleDetection
		{
			get { return Instance._fManualIdleDetection; }
			set { Instance._fManualIdleDetection = value; }
		}
		
		/// <summary>
		/// The check, lock and re-check mean that concurrent first accesses assign s_instance only
		/// once.
		/// </summary>
		private static TouchGestureListener Instance
		{
			get
			{
				if (object.Equals(s_instance, null))
				{
					lock(s_lock)
					{
						if (object.Equals(s_instance, null))
						{
							s_instance = ReferenceUtil.GetOrCreateSingleton<TouchGestureListener>();
						}
					}
				}
				return s_instance;
			}
		}
		
		/// <summary>
		/// The check is deferred through UpdateManager.BeginInvoke, so it runs on a later pass of
		/// that manager. Nothing is queued when no callback is set.
		/// </summary>
		public static void DetectUserIdle ()
		{
			if (Instance._idleCallback != null)
			{
				Mineria.Utils.UpdateManager.BeginInvoke (() => { Instance._DetectUserIdle (); });
			}
		}
		
		/// <summary>
		/// Restarts the idle timer as if input had just arrived.
		/// </summary>
		public static void ResetIdleDetection ()
		{
			Instance._lastInputTime = Time.unscaledTime;
		}
		
		/// <summary>
		/// Higher priority runs first. Registering the same delegate twice adds two entries.
		/// </summary>
		public static void RegisterDragHandler (int priority, DragHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_RegisterHandler (Instance._rgDragHandler, priority, handler);
			}
		}
		
		/// <summary>
		/// Removes only the first matching entry, and does nothing if none matches.
		/// </summary>
		public static void UnregisterDragHandler (DragHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_UnregisterHandler (Instance._rgDragHandler, handler);
			}
		}
		
		public static void RegisterPinchHandler (int priority, PinchHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_RegisterHandler (Instance._rgPinchHandler, priority, handler);
			}
		}
		
		public static void UnregisterPinchHandler (PinchHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_UnregisterHandler (Instance._rgPinchHandler, handler);
			}
		}
		
		public static void RegisterTapHandler (int priority, TapHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_RegisterHandler (Instance._rgTapHandler, priority, handler);
			}
		}
		
		public static void UnregisterTapHandler (TapHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_UnregisterHandler (Instance._rgTapHandler, handler);
			}
		}
		
		public static void RegisterScrollWheelHandler (int priority, ScrollWheelHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_RegisterHandler (Instance._rgScrollWheelHandler, priority, handler);
			}
		}
		
		public static void UnregisterScrollWheelHandler (ScrollWheelHandler handler)
		{
			if (!object.Equals(Instance, null))
			{
				_UnregisterHandler (Instance._rgScrollWheelHandler, handler);
			}
		}
		
		// NOTE: It's better to explicitly respond to UI events rather than relying on this method or this class
		public static void ListenToEventsFromUI (DragHandler handler, bool acceptEvent)
		{
			// Affects only the first registered entry that equals the handler. An unregistered
			// handler is left unaffected.
			_ListenToEventsFromUI (Instance._rgDragHandler, handler, acceptEvent);
		}
		
		// NOTE: It's better to explicitly respond to UI events rather than relying on this method or this class
		public static void ListenToEventsFromUI (PinchHandler handler, bool acceptEvent)
		{
			_ListenToEventsFromUI (Instance._rgPinchHandler, handler, acceptEvent);
		}
		
		// NOTE: It's better to explicitly respond to UI events rather than relying on this method or this class
		public static void ListenToEventsFromUI (TapHandler handler, bool acceptEvent)
		{
			_ListenToEventsFromUI (Instance._rgTapHandler, handler, acceptEvent);
		}
		
		private void Update ()
		{
			_UpdateTouchState ();
		}
	
		/// <summary>
		/// _lastInputTime is reset before the call, so the callback fires at most once per
		/// threshold. Example: threshold 120 s and last input at 10 s: it fires on the first frame
		/// after 130 s, then after 250 s if there is still no input.
		/// </summary>
		private void _DetectUserIdle ()
		{
			if (_idleCallback != null && Time.unscaledTime - _lastInputTime > _idleThreadshold)
			{
				_lastInputTime = Time.unscaledTime;
				_idleCallback ();
			}
		}
		
		private void _UpdateTouchState ()
		{
			// Idle detection runs before the enabled check, so it keeps working while gestures are
			// disabled.
			if (!_fManualIdleDetection) {
				_DetectUserIdle ();
			}
			if (!_isEnabled) 
			{
				return;
			}

			List<TouchData> liveTouches = null;
			
			// Touches take precedence: the mouse is read only when no touch is present.
			if (Input.touchCount > 0)
			{
				// If we take input data, record the current time for idle detection
				_lastInputTime = Time.unscaledTime;

				liveTouches = new List<TouchData>();
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch te = Input.GetTouch (i);
					// Ended and Canceled touches are dropped, so a finger lifted this frame
					// already counts as gone, which triggers Stop and possibly a tap.
					if (te.phase != TouchPhase.Canceled && te.phase != TouchPhase.Ended)
					{
						liveTouches.Add (new TouchData {
							FingerId  = te.fingerId,
							Position  = te.position,
						});
					}
				}
			}
			else 
			if (Input.GetMouseButton (0))
			{
				// If we take input data, record the current time for idle detection
				_lastInputTime = Time.unscaledTime;

				// A button reported as released this frame yields no live touch, ending the drag
				// the way lifting a finger would.
				if (!Input.GetMouseButtonUp (0))
				{
					liveTouches = new List<TouchData>();
					liveTouches.Add (new TouchData {
						FingerId = -1,
						Device = TouchDevice.Mouse,
						Position = Input.mousePosition,
					});
				}
			}
			
			//Start Invoke HighFPS
			if (liveTouches != null) {
				// The frame rate is set again every frame: high while anything touches, low
				// otherwise.
				FPSController.SwitchToHighFPS ();
			} else {
				FPSController.SwitchToLowFPS ();
			}
			//End Invoke
			
			_ProcessTouchInput (liveTouches);
			// Scrolling is handled apart from _mode and after the gesture processing.
			float scrollDelta = Input.GetAxis (Bindings.kAxis_ScrollWheel);
			if (scrollDelta != 0)
			{
				// If we take input data, record the current time for idle detection
				_lastInputTime = Time.unscaledTime;

				_FireScrollWheelEvent (scrollDelta);
			}
		}
		
		/// <summary>
		/// Sorts by descending priority, e.g. 1, 5, 3 becomes 5, 3, 1. List.Sort is not stable, so
		/// the order of equal priorities is not fixed.
		/// </summary>
		private static void _RegisterHandler <T>(List<HandlerContainer <T>> container, int priority, T handler)
		{
			container.Add (new HandlerContainer <T>{ Priority = priority, Handler = handler});
			container.Sort ((a, b) => b.Priority - a.Priority );
		}
		
		private static void _UnregisterHandler <T>(List<HandlerContainer <T>> container, T handler)
		{
			// Delegate equality compares target and method, so a fresh delegate for the same
			// method on the same object matches.
			for (int i = 0; i < container.Count; i++)
			{
				if (container[i].Handler.Equals (handler))
				{
					container.RemoveAt (i);
					break;
				}
			}
		}
		
		private static void _ListenToEventsFromUI <T>(List<HandlerContainer <T>> container, T handler, bool acceptEvent)
		{
			for (int i = 0; i < container.Count; i++)
			{
				if (container[i].Handler.Equals (handler))
				{
					container[i].AcceptEventFromUI = acceptEvent;
					break;
				}
			}
		}
		
		/// <summary>
		/// Matches by FingerId to follow one finger even when its index in the touch list changes.
		/// Returns null when touch is null or that finger is no longer live.
		/// </summary>
		private TouchData _FindTouchDataByFingerId (List<TouchData> liveTouches, TouchData touch)
		{
			TouchData res = null;
			if (touch != null)
			{
				for (int i = 0; i < liveTouches.Count; i++)
				{
					if (liveTouches[i].FingerId == touch.FingerId)
					{
						res = liveTouches[i];
						break;
					}
				}
			}
			return res;
		}
		
		private void _ProcessTouchInput (List<TouchData> liveTouches)
		{
			int liveTouchCount = 0;
			if (liveTouches != null)
			{
				liveTouchCount = liveTouches.Count;
			}
			
			// In None, one touch starts a drag, and two or more start a pinch from the first two
			// (extra touches are ignored). In Drag, losing the finger stops it, and a second
			// finger turns it into a pinch. In Pinch, dropping to one finger turns it into a drag
			// with that finger, and losing a tracked finger restarts the pinch with the first two
			// live touches.
			switch (_mode)
			{
			case TouchMode.None:
				switch (liveTouchCount)
				{
				case 0:
					// Do nothing
					break;
				
				case 1:
					// The flag is cleared only when a drag starts from no gesture. A drag that
					// follows a pinch keeps it true and cannot produce a tap.
					_isMultiTouchGesture = false;
					_FireDragStart (liveTouches[0]);
					break;
					
				default:
					_FirePinchStart (liveTouches[0], liveTouches[1]);
					break;
				}
				break;
				
			case TouchMode.Drag:
				switch (liveTouchCount)
				{
				case 0:
					// Passing 0 is what allows the tap check in _FireDragStop.
					_FireDragStop (liveTouchCount);
					break;
				
				case 1:
					TouchData dragProgressTouch = _FindTouchDataByFingerId (liveTouches, _finger1Latest);
					if (dragProgressTouch != null)
					{
						_FireDragProgress (dragProgressTouch);
					}
					else
					{
						// The tracked finger was replaced by another in one frame; with a count of
						// 1, no tap fires.
						_FireDragStop (liveTouchCount);
					}
					break;
					
				default:
					// A count of two or more rules out a tap before the pinch begins.
					_FireDragStop (liveTouchCount);
					_FirePinchStart (liveTouches[0], liveTouches[1]);
					break;
				}
				break;
				
			case TouchMode.Pinch:
				switch (liveTouchCount)
				{
				case 0:
					_FirePinchStop ();
					break;
				
				case 1:
					_FirePinchStop ();
					_FireDragStart (liveTouches[0]);
					break;
					
				default:
					TouchData pinchProgressTouch1 = _FindTouchDataByFingerId (liveTouches, _finger1Latest);
					TouchData pinchProgressTouch2 = _FindTouchDataByFingerId (liveTouches, _finger2Latest);
					if (pinchProgressTouch1 != null && pinchProgressTouch2 != null)
					{
						_FirePinchProgress (pinchProgressTouch1, pinchProgressTouch2);
					}
					else
					{
						_FirePinchStop ();
						_FirePinchStart (liveTouches[0], liveTouches[1]);
					}
					break;
				}
				break;
			}
		}
		
		private void _FireScrollWheelEvent (float delta)
		{
			for (int i = 0; i < _rgScrollWheelHandler.Count; i++)
			{
				try {
				// Scroll handlers have no UI filter. An exception is logged and the next handler
				// is tried.
				if (_rgScrollWheelHandler[i].Handler (delta))
				{
					break;
				}
				} catch (Exception e) { Debug.LogException (e); }
			}
		}
		
		private void _FireDragEvent (TouchGesturePhase phase)
		{
			for (int i = 0; i < _rgDragHandler.Count; i++)
			{
				// A handler is skipped for a gesture that began over UI unless it opted in.
				if (_rgDragHandler[i].AcceptEventFromUI || !_isGestureStartFromUI)
				{
					try {
					// Handlers get the first finger's start and latest positions, i.e. the total
					// displacement, not a per-frame delta.
					if (_rgDragHandler[i].Handler (phase, _finger1Start.Position, _finger1Latest.Position))
					{
						break;
					}
					} catch (Exception e) { Debug.LogException (e); }
				}
			}
		}
		
		private void _FirePinchEvent (TouchGesturePhase phase)
		{
			for (int i = 0; i < _rgPinchHandler.Count; i++)
			{
				if (_rgPinchHandler[i].AcceptEventFromUI || !_isGestureStartFromUI)
				{
					try {
					if (_rgPinchHandler[i].Handler (phase, _finger1Start.Position, _finger2Start.Position, _finger1Latest.Position, _finger2Latest.Position))
					{
						break;
					}
					} catch (Exception e) { Debug.LogException (e); }
				}
			}
		}
		
		private void _FireTapEvent ()
		{
			// A sequence that included a pinch produces no tap until a drag starts again from no
			// gesture.
			if (!_isMultiTouchGesture)
			{
				for (int i = 0; i < _rgTapHandler.Count; i++)
				{
					if (_rgTapHandler[i].AcceptEventFromUI || !_isGestureStartFromUI)
					{
						try {
						if (_rgTapHandler[i].Handler (_finger1Latest.Position))
						{
							break;
						}
						} catch (Exception e) { Debug.LogException (e); }
					}
				}
			}
		}

		private void _FireDragStart (TouchData touch)
		{
			_mode = TouchMode.Drag;
			_isGestureStartFromUI = _IsTouchStartFromUI (touch);
			_moveRange = 0;
			_finger1Start = _finger1Latest = touch;
			
			_FireDragEvent (TouchGesturePhase.Start);
		}
		
		private void _FireDragProgress (TouchData touch)
		{
			// Progress fires only when the position changed; frames where the finger is still send
			// nothing.
			if (_mode == TouchMode.Drag && !_finger1Latest.Position.Equals (touch.Position))
			{
				_finger1Latest = touch;
				// Keeps the farthest distance ever reached from the start. Example: moving 15
				// units out and back to 2 leaves _moveRange at 15, which is not below 10, so no
				// tap.
				_moveRange = Math.Max (_moveRange, Vector3.Distance (_finger1Start.Position, _finger1Latest.Position));
				
				_FireDragEvent (TouchGesturePhase.Progress);
			}
		}
		
		private void _FireDragStop (int numFingersAfterRelease)
		{
			if (_mode == TouchMode.Drag)
			{
				// Tap handlers run before drag handlers receive Stop.
				if (numFingersAfterRelease == 0 && _moveRange < _maxTapRange)
				{
					_FireTapEvent ();
				}
				
				_FireDragEvent (TouchGesturePhase.Stop);
				
				_mode = TouchMode.None;
				_isGestureStartFromUI = false;
			}
		}
		
		private void _FirePinchStart (TouchData touch1, TouchData touch2)
		{
			_mode = TouchMode.Pinch;
			// The pinch counts as starting from UI if either finger did.
			_isGestureStartFromUI = _IsTouchStartFromUI (touch1) || _IsTouchStartFromUI (touch2);
			_isMultiTouchGesture = true;
			
			_finger1Start = _finger1Latest = touch1;
			_finger2Start = _finger2Latest = touch2;

			_FirePinchEvent (TouchGesturePhase.Start);
		}
		
		private void _FirePinchProgress (TouchData touch1, TouchData touch2)
		{
			// Progress fires when either finger moved.
			if (_mode == TouchMode.Pinch && 
			    (!_finger1Latest.Position.Equals (touch1.Position) || !_finger2Latest.Position.Equals (touch2.Position)))
			{
				_finger1Latest = touch1;
				_finger2Latest = touch2;
				
				_FirePinchEvent (TouchGesturePhase.Progress);
			}
		}
		
		private void _FirePinchStop ()
		{
			if (_mode == TouchMode.Pinch)
			{
				// Ending a pinch never produces a tap.
				_FirePinchEvent (TouchGesturePhase.Stop);
				
				_mode = TouchMode.None;
				_isGestureStartFromUI = false;
			}
		}

		private bool _IsTouchStartFromUI (TouchData touchData)
		{
			// The result comes from UICamera's current touch, or from its global isOverUI when no
			// touch is current.
			return UICamera.currentTouch == null ? UICamera.isOverUI : UICamera.currentTouch.isOverUI;
		}
		
		private bool _isEnabled;
		private bool _fManualIdleDetection;
		private bool _isGestureStartFromUI;
		private bool _isMultiTouchGesture;
		
		private TouchMode _mode;
		
		/// <summary>
		/// Gestures whose farthest move stays below this, in screen-position units, count as taps.
		/// </summary>
		public const double MAX_TAP_RANGE = 10;
		private double _maxTapRange;
		private double _moveRange;
		
		/// <summary>
		/// Start values are fixed when a gesture begins; Latest values follow progress. The second
		/// finger is meaningful only in Pinch.
		/// </summary>
		private TouchData _finger1Start;
		private TouchData _finger2Start;
		private TouchData _finger1Latest;
		private TouchData _finger2Latest;
		
		private List<HandlerContainer <TapHandler>> _rgTapHandler;
		private List<HandlerContainer <DragHandler>> _rgDragHandler;
		private List<HandlerContainer <PinchHandler>> _rgPinchHandler;
		private List<HandlerContainer <ScrollWheelHandler>> _rgScrollWheelHandler;
		
		// Use by DetectUserIdle()
		private float _idleThreadshold = 120.0f; // By default, user is idle after 120 seconds without input
		/// <summary>
		/// Kept in unscaled time, so Time.timeScale does not affect idle timing.
		/// </summary>
		private float _lastInputTime;
		private Action _idleCallback;
	}
}
