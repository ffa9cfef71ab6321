// Stand-in for NGUI's UICamera: each frame it reads the pointer (the first touch, else the mouse)
// from UnityEngine.Input, finds the UI's collider under it with a ray from its camera, and sends that
// object OnPress(true/false), OnDrag and OnClick (and OnDoubleClick for a second click on it
// within 0.35 s), as NGUI does. The pressed object becomes the selected one (OnSelect).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		internal GameObject current;
		internal GameObject pressed;
		internal Vector2 pos;

		public bool isOverUI { get { return current != null; } }
	}

	static List<UICamera> list = new List<UICamera>();
	static GameObject mSelected;

	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;

	public static UICamera current { get { return list.Count > 0 ? list[0] : null; } }
	public static Camera currentCamera { get { return current != null ? current.camera : null; } }
	public static Camera mainCamera { get { return currentCamera; } }
	public static bool isOverUI { get { return hoveredObject != null; } }

	internal static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			if (mSelected != null) mSelected.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			mSelected = value;
			if (value != null) value.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	public Camera camera { get { return GetComponent<Camera>(); } }

	MouseOrTouch mTouch;
	GameObject mLastClicked;
	float mLastClickTime;

	// A collider of the UI (under a UIRoot, or a widget's): the UI's own layer, as NGUI's event
	// mask is; the 3D world's colliders are not the UI camera's.
	static bool InUI(GameObject go)
	{
		return NGUITools.FindInParents<UIRoot>(go) != null || NGUITools.FindInParents<UIWidget>(go) != null;
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Update()
	{
		Camera cam = camera;
		if (cam == null || this != current) return;
		Vector2 pos = Input.mousePosition;
		bool down = Input.GetMouseButton(0);
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			pos = touch.position;
			down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
		}
		RaycastHit hit;
		Ray ray = cam.ScreenPointToRay(pos);
		hoveredObject = Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, cam.cullingMask, InUI) ? hit.collider.gameObject : null;
		if (down && mTouch == null)
		{
			mTouch = new MouseOrTouch { current = hoveredObject, pressed = hoveredObject, pos = pos };
			currentTouch = mTouch;
			selectedObject = hoveredObject;
			if (mTouch.pressed != null) mTouch.pressed.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		}
		else if (mTouch != null)
		{
			currentTouch = mTouch;
			mTouch.current = hoveredObject;
			if (mTouch.pressed != null && pos != mTouch.pos) mTouch.pressed.SendMessage("OnDrag", pos - mTouch.pos, SendMessageOptions.DontRequireReceiver);
			mTouch.pos = pos;
			if (!down)
			{
				if (mTouch.pressed != null)
				{
					mTouch.pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
					if (mTouch.pressed == hoveredObject)
					{
						hoveredObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
						if (mLastClicked == hoveredObject && Time.unscaledTime - mLastClickTime < 0.35f)
							hoveredObject.SendMessage("OnDoubleClick", null, SendMessageOptions.DontRequireReceiver);
						mLastClicked = hoveredObject;
						mLastClickTime = Time.unscaledTime;
					}
				}
				mTouch = null;
			}
		}
		else currentTouch = null;
	}
}
