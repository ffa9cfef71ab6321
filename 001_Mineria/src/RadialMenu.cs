/*
 * Drives a fan-shaped menu pivoting on the screen's bottom-right corner, with tab buttons on a
 * 568-unit circle inside a container whose rotation is the menu angle. Drags that start in an
 * outer ring rotate the container and end in a fling or spring-back through the RotateToStop
 * component. Drags in an inner ring turn a zoom knob, and taps near a button raise the item
 * handlers. The menu button toggles expansion on click and raises the long-press handlers after
 * half a second held. The Start phase of a drag records its decision in mNeedDetect and
 * mMenuStatus for the Progress and Stop phases.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.Utils;
using Mineria.GUI;
using Mineria.Audio;
using Mineria.HumanInput;
using UnityEngine;

public sealed partial class RadialMenu : ObservableEntity
{
  public enum MenuItem : int
  {
    REPORT,
    KINGDOM,
    ALLIANCE,
    SETTING,
    HELP,
    RANK,
    FRIENDS,
    ACHIEVEMENT,
    BAG,
    MARK,
    CHAT,
    MAIL
  }
  
  public RadialMenu(GameObject go, MenuItem[] items)
  {
    mMenuStatus = DragMode.IDLE;
    mNeedDetect = false;

    mMenuUIObjects = new List<MenuTabButton>();
    mAngleBuffer = new CircularBuffer<float>(5);
    mTimeBuffer = new CircularBuffer<float>(5);
    mMenuExpanded = false;
    mSignContainer = go.FindChildByName("Num");
    mZoomOn = go.FindChildByName("Off");
    mLabel = mZoomOn.FindChildByName("On");
    mSign = go.FindChildByName("Dot");
    // Starts at -90 degrees, the collapsed pose that IsExpanded tweens back to.
    mSign.transform.localRotation = Quaternion.Euler(0, 0, -90);
    mBackup = mSignContainer.GetComponent<RotateToStop>();
    mBackup.OnRotationChanged += this._OnRotationChanged;
    mBackup.OnRotateStopped += this._OnRotationStopped;
    UIEventListener listener = go.GetEventListener("btn_menu");
    listener.onClick = new UIEventListener.VoidDelegate(this._OnButtonClicked);
    listener.onPress = new UIEventListener.BoolDelegate(this._OnButtonPressed);

    TouchGestureListener.RegisterDragHandler(100, this._OnDragGestureTouch);
    TouchGestureListener.RegisterTapHandler(100, this._OnTapGestureTouch);

    foreach(MenuItem item in items)
    {
      this._AddMenuItem(item);
    }

    mScale = 1.0f;

    // Outside the UIRoot's height limits, hit-test radii scale by screen height over the limit.
    // For example, 480 pixels against a minimum of 640 gives 0.75, so the outer ring 460..680
    // becomes 345..510.
    UIRoot parentRoot = NGUITools.FindInParents<UIRoot>(go);
    if (parentRoot != null) {
        if (UnityEngine.Screen.height < parentRoot.minimumHeight)  {
            mScale = (float)UnityEngine.Screen.height / parentRoot.minimumHeight;
        } else if (UnityEngine.Screen.height > parentRoot.maximumHeight) {
            mScale = (float)UnityEngine.Screen.height / parentRoot.maximumHeight;
        }
    }
  }

  public delegate void MenuItemHandler(MenuItem item);
  private DisposableEvent _OnItemClicked = new DisposableEvent();
	
	private DisposableEvent _OnOneClick = new DisposableEvent();

  public void AddItemHandler(MenuItemHandler action)
  {
    this._OnItemClicked.Register(action);
  }
  
  public void RemoveItemHandler(MenuItemHandler action)
  {
    this._OnItemClicked.Unregister(action);
  }

  public void AddLongPressHandler(System.EventHandler action)
  {
    this._OnOneClick.Register(action);
  }

  public void RemoveLongPressHandler(System.EventHandler action)
  {
    this._OnOneClick.Unregister(action);
  }

  public bool IsExpanded
  {
    get { return mMenuExpanded; }
    set
    {
      // The guard keeps a same-value set from restarting the tween and re-toggling the buttons.
      if (mMenuExpanded != value)
      {
        this._SetProperty<bool>("IsExpanded", ref mMenuExpanded, value);

        if (mMenuExpanded)
        {
          TweenRotation com = TweenRotation.Begin(mSign, 0.1f, Quaternion.Euler(0, 0, 0));
          com.from = new Vector3(0, 0, -90);
        }
        else
        {
          TweenRotation com = TweenRotation.Begin(mSign, 0.1f, Quaternion.Euler(0, 0, -90));
          com.from = new Vector3(0, 0, 0);
        }

        foreach (MenuTabButton item in mMenuUIObjects)
        {
          // Buttons are hidden rather than removed, so the list and their positions survive a
          // collapse.
          item.UIObject.SetActive(mMenuExpanded);
          item.UIObject.MakePixelPerfect();
        }
      }
    }
  }

  public float MenuAngle
  {
    get { return mSignContainer.transform.localRotation.eulerAngles.z; }
    // Rotating the container moves every button at once; _RefreshMenu then passes the new angle to
    // each button.
    set { mSignContainer.transform.localRotation = Quaternion.Euler(0, 0, value); this._RefreshMenu(); }
  }

  public float Zoom
  {
    get { return mZoom; }
    set { if (mZoom != value) { this._SetProperty<float>("Zoom", ref mZoom, value); this._RefreshZoom(); } }
  }

  /// <summary>
  /// Unlike the Zoom setter, this skips _SetProperty and only moves the knob.
  /// </summary>
  public void SetZoom(float newZoom)
  {
    if (mZoom != newZoom)
    {
      mZoom = newZoom;
      this._RefreshZoom();
    }
  }

  protected override void _DisposeInternal()
  {
    mSign = null;
    mSignContainer = null;
    mZoomOn = null;
    mLabel = null;
    if (mBackup != null)
    {
      mBackup.OnRotationChanged -= this._OnRotationChanged;
      mBackup.OnRotateStopped -= this._OnRotationStopped;
    }
    
    if (mMenuUIObjects != null)
    {
      foreach(MenuTabButton item in mMenuUIObjects)
      {
        item.Dispose();
      }
      mMenuUIObjects.Clear();
    }
    _OnItemClicked.Dispose();
    // Without these calls the static listener would keep calling into a disposed menu.
    TouchGestureListener.UnregisterDragHandler(_OnDragGestureTouch);
    TouchGestureListener.UnregisterTapHandler(_OnTapGestureTouch);

    base._DisposeInternal();
  }

  private void _OnRotationStopped(object sender, System.EventArgs e)
  {
    float angle = MineriaExtensions.RegulateAngle(MenuAngle);
    
    // A negative regulated angle springs back to zero over 0.2 seconds.
    if(angle < 0)
    {
      // 播放回弹动画
      mBackup.StartRotateWithTarget(Vector3.zero, 0.2f);
    }
    else
    {
      // The upper spring-back limit is 19 degrees per item minus 89.5. With 8 items it is 62.5;
      // with 4 items it is -13.5, so only the lower bound applies.
      float endPos = mMenuUIObjects.Count * 19 - 80 - 12 + 2.5f ;
      if (endPos > 0 && angle > endPos)
      {
        // 播放回弹动画
        mBackup.StartRotateWithTarget(new Vector3(0, 0, endPos), 0.2f);
      }
    }
    foreach (MenuTabButton item in mMenuUIObjects)
    {
      item.UIObject.MakePixelPerfect();
    }
  }
	
	private void _OnRotationChanged(object sender, System.EventArgs e)
	{
		this._RefreshMenu();
	}

  private void _RefreshMenu()
  {
    foreach (MenuTabButton item in mMenuUIObjects)
    {
      item.SetAngle(MenuAngle);
      item.UIObject.MakePixelPerfect();
    }
  }

  private void _AddMenuItem(MenuItem item)
  {
    MenuTabButton second = new MenuTabButton(mSignContainer);
    second.SetKind(item);
    // Items step 19 degrees down from 80: the first at 80, the second at 61, the third at 42. At
    // 80 degrees the local position is about (-559.4, 98.6).
    float angle = 80 - 19 * mMenuUIObjects.Count;
    second.UIObject.transform.localPosition = new Vector3(-568 * Mathf.Sin(Mathf.Deg2Rad * angle), 568 * Mathf.Cos(Mathf.Deg2Rad * angle), 0);
    second.UIObject.MakePixelPerfect();
    second.SetHighlighted(false);
    mMenuUIObjects.Add(second);
  }

  private float _AngleToZoom(float angle)
  {
      // Angles of 270 and up count as the top end (7), so a bearing just past zero gives full zoom
      // instead of clamping to 83. Angles 7..83 map linearly to zoom 1..0; for example, 45 gives
      // 38/76 = 0.5.
      if (angle >= 270) {
          angle = 7.0f;
      } else {
          angle = Mathf.Max(7.0f, Mathf.Min(83.0f, angle));
      }
      return (83.0f - angle) / 76.0f;
  }

  private float _ZoomToAngle(float zoom)
  {
    // Inverse of _AngleToZoom over its clamped range: zoom 0.5 gives 45 degrees, 1 gives 7 and 0
    // gives 83.
    return 7.0f + 76.0f * (1 - zoom);
  }

  private void _RefreshZoom()
  {
    float angle = _ZoomToAngle(mZoom);
    mZoomOn.transform.localRotation = Quaternion.Euler(0, 0, angle);
    // The label counter-rotates by the same angle, so it keeps its screen orientation while the
    // knob turns.
    mLabel.transform.localRotation = Quaternion.Euler(0, 0, -angle);
  }

  private bool _OnDragGestureTouch(TouchGesturePhase phase, Vector3 startPoint, Vector3 point) 
  {
    // This is read before the switch updates it. A Start therefore returns the previous flag,
    // which is false after any Stop, while a tracked drag's Stop still returns true.
    bool handled = mNeedDetect;
    if (IsExpanded)
    {
			// The pivot is the screen's bottom-right corner in screen coordinates.
			Vector3 st = new Vector3(UnityEngine.Screen.width, 0, point.z);

      switch (phase)
      {
        case TouchGesturePhase.Start:
          {
            mBackup.StopRotate();
            mTimeBuffer.Clear();
            mAngleBuffer.Clear();
            
            //判断起始点的位置
            float dist = Vector3.Distance(point, st);
            // Touches 460 to 680 scaled pixels from the pivot grab the menu ring and 320 to 460
            // the zoom ring. Anything else leaves mNeedDetect false, so the rest of the drag is
            // ignored.
            if(460.0f * mScale < dist && dist < 680.0f * mScale)
            {
              mNeedDetect = true;
              mStartAngle = MenuAngle;
              // The starting bearing; later bearings minus this give the rotation added to
              // mStartAngle.
              mAngleOffset = Quaternion.FromToRotation(Vector3.up, point - st).eulerAngles.z;
              
              mTimeBuffer.Push(Time.time);
              mAngleBuffer.Push(MenuAngle);

              foreach (MenuTabButton item in mMenuUIObjects)
              {
                if(Vector3.Distance(point, UICamera.mainCamera.WorldToScreenPoint(item.UIObject.transform.position)) < 40.0f * mScale)
                {
                  item.SetHighlighted(true);
                  break;
                }
              }

              mMenuStatus = DragMode.PULL_SIGN;
            }
            else if(320.0f * mScale < dist && dist < 460.0f * mScale)
            {
              mNeedDetect = true;
              mMenuStatus = DragMode.CHANGE_ZOOM;
            }
            break;
          }
        case TouchGesturePhase.Progress:
          {
            mBackup.StopRotate();

            if (mNeedDetect)
            {
              switch (mMenuStatus)
              {
                case DragMode.CHANGE_ZOOM:
                  {
                    this.Zoom = this._AngleToZoom(Quaternion.FromToRotation(mLabel.transform.localPosition, point - st).eulerAngles.z);
                    break;
                  }
                case DragMode.PULL_SIGN:
                  {
                    float offset = Quaternion.FromToRotation(Vector3.up, point - st).eulerAngles.z;
                    // The menu follows the finger's change in bearing: a start angle of 20, start
                    // bearing of 300 and current bearing of 310 give 30.
                    MenuAngle = mStartAngle + offset - mAngleOffset;
                    mTimeBuffer.Push(Time.time);
                    mAngleBuffer.Push(MenuAngle);
                    break;
                  }
              }
            }

            break;
          }
        case TouchGesturePhase.Stop:
          {
            if (mNeedDetect && mMenuStatus == DragMode.PULL_SIGN)
            {
              mTimeBuffer.Push(Time.time);
              mAngleBuffer.Push(MenuAngle);

              foreach (MenuTabButton item in mMenuUIObjects)
              {
                item.SetHighlighted(false);
              }

              // Compares the buffer's First and Last samples (capacity five). Moves of 5 degrees
              // or less settle instead of flinging.
              float angle = MineriaExtensions.RegulateAngle(mAngleBuffer.Last - mAngleBuffer.First);
              if (Mathf.Abs(angle) > 5)
              {
                // Converts to degrees per second: 30 degrees over 0.2 seconds is 150, which is
                // clamped to 100 below. Speeds of 1 or less settle in place.
                angle = angle / (mTimeBuffer.Last - mTimeBuffer.First);

                if (Mathf.Abs(angle) > 1)
                {
                  if (Mathf.Abs(angle) > 100)
                  {
                    angle = Mathf.Sign(angle) * 100;
                  }
                  mBackup.StartRotateWithSpeed(new Vector3(0, 0, angle), 0.5f);
                }
                else
                {
                  this._OnRotationStopped(this, null);
                }
              }
              else
              {
                this._OnRotationStopped(this, null);
              }
            }

            // Reset on every Stop, tracked or not, so the next Start begins clean.
            mNeedDetect = false;
            mMenuStatus = DragMode.IDLE;

            break;
          }
      }
    }
    return handled;
  }

  private bool _OnTapGestureTouch(Vector3 point) 
  {
    bool handled = false;
    if (!IsExpanded)
    {
      return handled;
    }

    foreach (MenuTabButton item in mMenuUIObjects)
    {
      // The tap radius is twice the Start highlight radius, and the first button within it wins.
      if(Vector3.Distance(point, UICamera.mainCamera.WorldToScreenPoint(item.UIObject.transform.position)) < (80.0f * mScale))
      {
        AudioManager.PlaySound("UI_MENU_BUTTON1");
        this._OnItemClicked.Invoke(item.GetKind());
        handled = true;
        break;
      }
    }
    return handled;
  }

  private void _OnButtonClicked(GameObject go)
  {
    if (!mLongPressed)
    {
      this.IsExpanded = !this.IsExpanded;
      AudioManager.PlaySound("UI_MENU_BUTTON2");
    }
  }

  private void _OnButtonPressed(GameObject go, bool isPressed)
  {
    mPressTime = Time.time;
    if(isPressed)
    {
      mLongPressed = false;
      // Checks after half a second whether the press is still held.
      UpdateManager.BeginInvoke(this._WhenButtonPressed, 0.5f);
    }
    else
    {
      // A release zeroes the press time, which makes the pending check do nothing.
      mPressTime = 0;
    }
  }

  void _WhenButtonPressed()
  {
		if(mPressTime > 0)
		{
			// Elapsed time plus 0.1 must exceed 0.5, so any press still held after more than 0.4
			// seconds counts.
			if((Time.time - mPressTime + 0.1f) > 0.5f)
			{
				_OnOneClick.Invoke(this, null);
				// Set after firing, so the click that follows the release does not also toggle the
				// menu.
				mLongPressed = true;
			}
		}
  }

  private DragMode mMenuStatus;

  private float mScale;

  private bool mMenuExpanded;
  private float mZoom;

  // 菜单的状态数据
  private bool mNeedDetect;
  private bool mLongPressed;
  private float mPressTime;
  private float mStartAngle;
  private float mAngleOffset;

  // 页面的UI
  private GameObject mSign;
  private GameObject mSignContainer;
  private GameObject mZoomOn;
  private GameObject mLabel;
  private List<MenuTabButton> mMenuUIObjects; // 菜单的ui对象列表

  private RotateToStop mBackup;
  
  private CircularBuffer<float> mTimeBuffer; // 临时存储触摸事件上一次的时间
  private CircularBuffer<float> mAngleBuffer;
}
