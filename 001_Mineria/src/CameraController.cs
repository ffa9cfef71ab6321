/*
 * Drives an orthographic camera rig from touch and mouse input: drag gestures pan the parent
 * object, two-finger gestures either pan or zoom, and the scroll wheel zooms in fixed steps. Every
 * position or zoom change leads into _CheckPanBounds, which pulls the rig back so the scaled
 * background template keeps covering the screen and then refreshes UI followers. Pan gestures
 * record recent screen positions and timestamps in two five-slot ring buffers, so releasing a fast
 * drag can hand a velocity to the DriftToStop component. Drift and shake components report their
 * movement through events that the constructor subscribes to and _DisposeInternal removes.
 */
using System;
using UnityEngine;

using Mineria.HumanInput;
using Mineria.GUI;
using Mineria.Network;
using SH.Model;
using SH.GUI;
using SH.Controller;
using Mineria.Data;

public sealed partial class CameraController : ObservableEntity, System.ComponentModel.INotifyPropertyChanged, IZoomable {

    /// <summary>
    /// Either helper component may be missing from camParent, so each one is used only after a null
    /// check.
    /// </summary>
    public CameraController(
        GameObject camParent,
        Camera backgroundCamera,
        GameObject template,
        float scale
    ) {
        m_ObjParent = camParent;
        m_Camera = backgroundCamera;

        m_fCameraBg_Scale = scale;
        m_ObjCameraBg = template;

        // Scaling the template enlarges the area the camera may show, and the same factor is
        // applied to m_ViewSize when the maximum zoom is computed below.
        m_ObjCameraBg.transform.localScale = m_ObjCameraBg.transform.localScale * m_fCameraBg_Scale;

        m_DriftScript = camParent.GetComponent<DriftToStop>();
        m_ShakeScript = camParent.GetComponent<CameraControllerShake>();

        // Both buffers hold the five latest drag samples: screen positions go in m_buf_pos and the
        // matching Time.time stamps go in m_Zoom_Values.
        m_buf_pos = new CircularBuffer<Vector3>( 5 );
        m_Zoom_Values = new CircularBuffer<float>( 5 );

        this.IsEnabled = true;

        if ( !object.Equals( m_DriftScript, null ) ) {
            m_DriftScript.OnPositionChanged += this._OnCameraPositionChanged;
        }
        if ( !object.Equals( m_ShakeScript, null ) ) {
            m_ShakeScript.OnPositionChanged += this._OnCameraShakeChanged;
        }

        // Each handler registered here is unregistered again in _DisposeInternal.
        TouchGestureListener.RegisterDragHandler( 0, _HandleDrag );
        TouchGestureListener.RegisterPinchHandler( 0, _HandlePinch );
        TouchGestureListener.RegisterScrollWheelHandler( 0, this._HandleScroll );

        m_ViewSize = new Vector3( 10.24f, 7.68f, 0.1f );
        m_ZoomMin = GameConfig.Current.BaseViewScale;
        m_ZoomMax =  _fnLimitMaxZoom().y;
        // ZoomMax starts as the scaled half-height and is lowered when the matching half-width
        // would pass the scaled half-width. For example, at scale 1 on a 1920x1080 screen, 7.68 /
        // 1080 * 1920 is about 13.65, which is more than 10.24, so ZoomMax becomes 10.24 / 1920 *
        // 1080, about 5.76.
        if ( _fnLimitMaxZoom().y / Screen.height * Screen.width > _fnLimitMaxZoom().x ) {
            m_ZoomMax = _fnLimitMaxZoom().x / Screen.width * Screen.height;
        }
        // This assignment must come last, because the setter clamps to m_ZoomMin and m_ZoomMax and
        // calls _CheckPanBounds, which reads m_ViewSize.
        this.ZoomValue = GameSettings.CityViewDefaultZoom;
    }

    private Vector3 _fnLimitMaxZoom() {
        return m_ViewSize * m_fCameraBg_Scale;
    }
    
    public bool IsEnabled {
        get { return m_IsEnabled; }
        set { m_IsEnabled = value; }
    }

    public Vector3 Position {
        get { return m_ObjParent.transform.position; }
        // Assigning an unchanged position does nothing. Otherwise the new value is clamped before
        // listeners are told, and the shake origin is read back from the transform so it receives
        // the clamped position rather than the value passed in.
        set {
            if ( m_ObjParent.transform.position != value ) {
                m_ObjParent.transform.position = value;
                _CheckPanBounds();
                _NotifyPropertyChanged( "Position" );
                if ( m_ShakeScript != null ) {
                    m_ShakeScript.OriginPosition = m_ObjParent.transform.position;
                }
            }
        }
    }

    public float ZoomValue {
        get { return m_Camera.orthographicSize; }
        set {
            // Pan bounds are reapplied after the clamp because a larger orthographic size can
            // bring the background's edge into view.
            m_Camera.orthographicSize = Mathf.Clamp( value, m_ZoomMin, m_ZoomMax );
            _NotifyPropertyChanged( "Zoom" );
            _CheckPanBounds();
        }
    }

    public float ZoomMax {
        get { return m_ZoomMax; }
    }
    
    public float ZoomMin {
        get { return m_ZoomMin; }
    }
    
    /// <summary>
    /// Gives zoom as a value from 0 to 1 between ZoomMin and ZoomMax. With ZoomMin 2 and ZoomMax 6,
    /// a size of 4 reads as 0.5, and setting 0.25 gives size 3.
    /// </summary>
    public float Zoom {
        get { return ( ZoomValue - ZoomMin ) / ( ZoomMax - ZoomMin ); }
        set { ZoomValue = ZoomMin + ( ZoomMax - ZoomMin ) * value; }
    }

    /// <summary>
    /// Re-clamps the camera position to the bounds of the city view.
    /// </summary>
    public void Reclamp() {
        _CheckPanBounds();
    }

    /// <summary>
    /// Removes every gesture handler and event subscription made in the constructor before the
    /// parent reference is dropped.
    /// </summary>
    protected override void _DisposeInternal() {
        TouchGestureListener.UnregisterDragHandler( _HandleDrag );
        TouchGestureListener.UnregisterPinchHandler( _HandlePinch );
        TouchGestureListener.UnregisterScrollWheelHandler( this._HandleScroll );

        if ( !object.Equals( m_DriftScript, null ) ) {
            m_DriftScript.OnPositionChanged -= this._OnCameraPositionChanged;
        }
        if ( !object.Equals( m_ShakeScript, null ) ) {
            m_ShakeScript.OnPositionChanged -= this._OnCameraShakeChanged;
        }

        m_ObjParent = null;

        base._DisposeInternal();
    }    

    /// <summary>
    /// Drift moves the rig without going through Position, so the clamp and notification happen
    /// here and the shake origin is moved to match.
    /// </summary>
    private void _OnCameraPositionChanged( object sender, EventArgs e ) {
        _CheckPanBounds();
        _NotifyPropertyChanged( "Position" );
        if ( m_ShakeScript != null ) {
            m_ShakeScript.OriginPosition = m_ObjParent.transform.position;
        }
    }

    /// <summary>
    /// Shake movement is clamped and announced, but it leaves OriginPosition unchanged.
    /// </summary>
    private void _OnCameraShakeChanged( object sender, EventArgs e ) {
        _CheckPanBounds();
        _NotifyPropertyChanged( "Position" );
    }

    private void _CheckZoomBounds( float a_PinchAmount ) {
        // Zoom is always set relative to m_CamZoomOrigin, which is captured when a pinch or a
        // scroll step begins. A pinch amount of 0.1 lowers the orthographic size by 2, which zooms
        // in, and a negative amount raises it.
        ZoomValue = m_CamZoomOrigin - ( a_PinchAmount * 20 );        
    }

    /// <summary>
    /// When enabled, every drag phase first halts any active drift before it is dispatched; the
    /// handler returns false in every case.
    /// </summary>
    private bool _HandleDrag( TouchGesturePhase a_Phase, Vector3 a_LastPosition, Vector3 a_CurrentPosition ) {
        if ( this.IsEnabled == true ) {
            if ( !object.Equals( m_DriftScript, null ) ) {
                m_DriftScript.StopDrift();
            }
            switch ( a_Phase ) {
                case TouchGesturePhase.Start:
                    _fnHandleDragStart( a_CurrentPosition );
                    break;
                case TouchGesturePhase.Progress:
                    _fnHandleDragProcess( a_LastPosition, a_CurrentPosition );
                    break;
                case TouchGesturePhase.Stop:
                    _fnHandleDragStop( a_CurrentPosition );
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Resets the velocity samples and captures the rig position and camera axes once, so that
    /// later progress offsets are measured against this fixed start.
    /// </summary>
    private void _fnHandleDragStart( Vector3 a_PosStart ) {
        m_buf_pos.Clear();
        m_Zoom_Values.Clear();
        m_buf_pos.Push( a_PosStart );
        m_Zoom_Values.Push( Time.time );

        m_WorldPositionInitial = Position;
        m_CamUpInitial = CoordinateConverter.ViewHeightVector( m_Camera );
        m_CamRightInitial = CoordinateConverter.ViewWidthVector( m_Camera );
    }

    private void _fnHandleDragProcess( Vector3 a_PosStart, Vector3 a_PosEnd ) {
        m_buf_pos.Push( a_PosEnd );
        m_Zoom_Values.Push( Time.time );

        // The offset is the screen movement as a fraction of the screen, multiplied by the
        // view-width or view-height vector. For example, moving half the screen width adds half of
        // m_CamRightInitial to the start position.
        Position = m_WorldPositionInitial +
            ( m_CamRightInitial * ( ( a_PosEnd.x - a_PosStart.x ) / Screen.width ) ) +
            ( m_CamUpInitial * ( ( a_PosEnd.y - a_PosStart.y ) / Screen.height ) );            
    }

    private void _fnHandleDragStop( Vector3 a_PosEnd ) {
        // A drift needs more than three buffered samples; shorter drags leave the buffers
        // untouched.
        if ( !object.Equals( m_DriftScript, null ) && m_buf_pos.Length > 3 ) {
            m_buf_pos.Push( a_PosEnd );
            m_Zoom_Values.Push( Time.time );
            // Velocity is the ground-plane difference between the First and Last buffered points,
            // divided by the time between their stamps.
            Vector3 vel = ( CoordinateConverter.ScreenToGround( m_Camera, m_buf_pos.First ) - CoordinateConverter.ScreenToGround( m_Camera, m_buf_pos.Last ) ) / ( m_Zoom_Values.Last - m_Zoom_Values.First );
            // Dividing by the orthographic size makes the threshold scale with zoom. At size 5, a
            // speed of 3 gives 0.6 and starts a drift, while a speed of 2 gives 0.4 and does not.
            if ( vel.magnitude / m_Camera.orthographicSize > 0.5f ) {
                m_DriftScript.StartDrift( vel, 0.75f );
            }
            m_buf_pos.Clear();
            m_Zoom_Values.Clear();
        }
    }

    /// <summary>
    /// Projects the background's corners, at plus or minus m_ViewSize in the template's local
    /// space, to screen pixels. The Rect starts at the top-left corner's x and the bottom-right
    /// corner's y.
    /// </summary>
    private Rect GetCameraRect() {
        Vector3 tlw = new Vector3( m_ViewSize.x * -1, m_ViewSize.y, 0 );
        Vector3 brw = new Vector3( m_ViewSize.x, m_ViewSize.y * -1, 0 );

        Vector3 tls = m_Camera.WorldToScreenPoint( m_ObjCameraBg.transform.TransformPoint( tlw ) );
        Vector3 brs = m_Camera.WorldToScreenPoint( m_ObjCameraBg.transform.TransformPoint( brw ) );
        
        return new Rect( tls.x, brs.y, brs.x - tls.x, tls.y - brs.y );
    }
    
    private void _CheckPanBounds() {
        Rect l_CamRect = GetCameraRect();
        // Starts from the screen centre and shifts it by any gap between a background edge and the
        // screen edge. If the background's left edge sits at x = 40, the target becomes the centre
        // plus 40, and moving the rig there slides the background left by 40 pixels.
        Vector3 l_BoundsBR = new Vector3( Screen.width / 2, Screen.height / 2, 0 );
        bool l_Changed = false; 
        
        // Only one side is corrected per axis, because the right-edge test runs only when the left
        // edge shows no gap.
        if (l_CamRect.center.x - l_CamRect.width / 2 > 0) {
            //left side
            l_BoundsBR.x += l_CamRect.center.x - l_CamRect.width / 2;
            l_Changed = true;            
        }
        else if (l_CamRect.center.x + l_CamRect.width / 2 < Screen.width) {
            //right side
            l_BoundsBR.x -= (Screen.width - l_CamRect.center.x - l_CamRect.width / 2);
            l_Changed = true;
        }
        if (l_CamRect.center.y - l_CamRect.height / 2 > 0) {
            //bottom, the Camera Rect starts at the top so the locations are reversed 
            l_BoundsBR.y += l_CamRect.center.y - l_CamRect.height / 2;
            l_Changed = true;
        }
        else if (l_CamRect.center.y + l_CamRect.height / 2 < Screen.height) {
            //top
            l_BoundsBR.y -= (Screen.height - l_CamRect.center.y - l_CamRect.height / 2);
            l_Changed = true;
        }

        //move the camera to the desired position 
        if ( l_Changed ) {
            l_BoundsBR = CoordinateConverter.ScreenToGround( m_Camera, l_BoundsBR );
            // The transform is written directly, since going through Position would call this
            // method again. Only x and z come from the ground point; the rig keeps its height.
            m_ObjParent.transform.position = new Vector3( l_BoundsBR.x, m_ObjParent.transform.position.y, l_BoundsBR.z );
        }

        // UI followers are refreshed on every call, even when nothing moved.
        UIFollowTarget.UpdateTargets();
    }

    /// <summary>
    /// A two-finger gesture starts as Stationary and is classified during progress. A
    /// DirectionSimilarity above 0.9 locks it into a pan from the starting midpoint, a negative
    /// value selects zoom, and any value in between keeps waiting.
    /// </summary>
    private bool _HandlePinch( TouchGesturePhase a_Phase, Vector3 a_FirstFingerStartPos,  Vector3 a_SecondFingerStartPos, Vector3 a_FirstFingerCurPos, Vector3 a_SecondFingerCurPos ) {
        if ( this.IsEnabled == true ) {
            if ( !object.Equals( m_DriftScript, null ) ) {
                m_DriftScript.StopDrift();
            }
            switch ( a_Phase ) {
                case TouchGesturePhase.Start:
                    // This local position is overwritten by _fnHandleDragStart if the gesture
                    // later locks into a pan.
                    m_WorldPositionInitial = m_Camera.transform.localPosition;
                    m_CamZoomOrigin = m_Camera.orthographicSize;
                    m_State = ZoomGestureState.kStationary;

                    cruDoubleZoomInitialPosOne = a_FirstFingerStartPos;
                    cruDoubleZoomInitialPosTwo = a_SecondFingerStartPos;
                    break;
                case TouchGesturePhase.Progress: {
                        float angle = MathUtils.DirectionSimilarity( a_FirstFingerStartPos, a_SecondFingerStartPos, a_FirstFingerCurPos, a_SecondFingerCurPos );

                        if ( m_State == ZoomGestureState.kStationary ) {
                            if ( angle > 0.9f ) {
                                //Locked
                                m_State = ZoomGestureState.kLocked;
                                _fnHandleDragStart( ( a_FirstFingerStartPos + a_SecondFingerStartPos ) / 2 );
                            }
                            else if ( angle < 0 ) {
                                //zoom
                                m_State = ZoomGestureState.kZoom;
                            }
                        }
                        else if ( m_State == ZoomGestureState.kZoom ) {
                            // The pinch amount is the change in finger distance from the baseline,
                            // as a fraction of screen width. On a 1000-pixel-wide screen, fingers
                            // moving from 200 to 400 apart give 0.2, which lowers the size by 4
                            // from m_CamZoomOrigin.
                            _CheckZoomBounds( ( Vector3.Distance( a_SecondFingerCurPos, a_FirstFingerCurPos ) - Vector3.Distance( cruDoubleZoomInitialPosTwo, cruDoubleZoomInitialPosOne ) ) / (float) Screen.width );
                        }
                        else if ( m_State == ZoomGestureState.kLocked ) {
                            // A locked pan turns into a zoom once the fingers spread past twice
                            // their starting distance. The baseline is reset to the current
                            // positions, while m_CamZoomOrigin keeps its value from the Start
                            // phase.
                            if ( Vector3.Distance( a_FirstFingerCurPos, a_SecondFingerCurPos ) > Vector3.Distance( a_FirstFingerStartPos, a_SecondFingerStartPos ) * 2 ) {
                                cruDoubleZoomInitialPosOne = a_FirstFingerCurPos;
                                cruDoubleZoomInitialPosTwo = a_SecondFingerCurPos;
                                m_State = ZoomGestureState.kZoom;
                            }
                            else {
                                _fnHandleDragProcess( ( a_FirstFingerStartPos + a_SecondFingerStartPos ) / 2, ( a_FirstFingerCurPos + a_SecondFingerCurPos ) / 2 );
                            }
                        }
                    }
                    break;
                case TouchGesturePhase.Stop:
                    // Releasing after a zoom starts no drift; a pan or an unclassified gesture
                    // passes its final midpoint to the drag-stop logic.
                    if ( m_State != ZoomGestureState.kZoom ) {
                        _fnHandleDragStop( ( a_FirstFingerCurPos + a_SecondFingerCurPos ) / 2 );
                    }
                    break;
            }
        }
        return false;
    }

    private bool _HandleScroll( float a_ScrollY ) {
        if ( this.IsEnabled == true ) {
            m_WorldPositionInitial = m_Camera.transform.localPosition;
            m_CamZoomOrigin = m_Camera.orthographicSize;

            // Each wheel event is a fixed step from the current size: a positive scroll lowers the
            // orthographic size by 0.2 and a negative one raises it by 0.2, before clamping.
            _CheckZoomBounds( ( a_ScrollY > 0 ) ? 0.01f : -0.01f );
        }

        return false;
    }
    
    private GameObject m_ObjParent;
    private Camera m_Camera;
    private GameObject m_ObjCameraBg;

    /// <summary>
    /// Holds the classification of the current two-finger gesture; it is reset at pinch start and
    /// advanced during progress.
    /// </summary>
    private ZoomGestureState m_State;

    private float m_CamZoomOrigin;
    
    private float m_ZoomMax;
    private float m_ZoomMin;


    private float m_fCameraBg_Scale;

    /* Zoom Values */
    private Vector3 m_ViewSize;
    /// <summary>
    /// Finger positions that serve as the zero point for pinch distance; they are reset when a
    /// locked pan becomes a zoom.
    /// </summary>
    private Vector3 cruDoubleZoomInitialPosOne;
    private Vector3 cruDoubleZoomInitialPosTwo;

    private Vector3 m_WorldPositionInitial;
    private Vector3 m_CamUpInitial;
    private Vector3 m_CamRightInitial;

    private DriftToStop m_DriftScript;
    private CameraControllerShake m_ShakeScript;

    private CircularBuffer<Vector3> m_buf_pos;
    /// <summary>
    /// Holds the Time.time of each sample in m_buf_pos and is pushed and cleared together with it.
    /// </summary>
    private CircularBuffer<float> m_Zoom_Values;

    private bool m_IsEnabled;
}
