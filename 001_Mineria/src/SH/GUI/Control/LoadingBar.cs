/*
 * Reveals a bar by widening the horizontal clip of a child UIPanel. Progress is the shown
 * fraction, and Target is a fraction it creeps toward at Speed per second since the last change.
 * Each setter restarts that timer and redraws at once.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SH.GUI.Control {
	public class LoadingBar : MonoBehaviour {
		[HideInInspector] float _progress = 0f;
		[HideInInspector] float _target = 0f;
		public float Speed;
		float _lastProgressUpdate;
		public float Progress {
			get {
				return _progress;
			}
			set {
				_progress = value;
				_isChanged = true;
				Update();
			}
		}
		public float Target {
			get {
				return _target;
			}
			set {
				_target = value;
				_isChanged = true;
				Update();
			}
		}

		float _width;
		bool _isChanged = true;
		UIPanel _panel;
		void Start() {
			var widget = GetComponent<UIWidget>();
			_width = widget.width;
			_panel = GetComponentInChildren<UIPanel>();
			_panel.baseClipRegion = new Vector4(widget.width / -2, 0, 0, widget.height * 1);
			_isChanged = true;
		}
		void Update() {
			// The setters call Update directly, which can happen before Unity runs Start.
			if (null == _panel) Start();
			if (_isChanged) {
				_lastProgressUpdate = Time.time;
				_isChanged = false;
			}
			float showing = _progress;
			if (_target > _progress) {
				// E.g. progress 0.2, target 0.8, Speed 0.5 and 0.6 s since the change shows 0.5,
				// capped at the target.
				showing = Mathf.Max(_progress, Mathf.Min(_target, _progress + Speed * (Time.time - _lastProgressUpdate)));
			}
			showing = Mathf.Max(0f, Mathf.Min(1f, showing));
			// The clip is centred at -width/2, so a clip width of 2 * width * fraction exposes
			// that fraction, and it never drops below 1.
			showing = Mathf.Max(1, Mathf.Ceil(_width * 2f * showing));
			var v4 = _panel.baseClipRegion;
			if (v4.z != showing) {
				_panel.baseClipRegion = new Vector4(_panel.baseClipRegion.x, _panel.baseClipRegion.y, showing, _panel.baseClipRegion.w);
			}
		}
	}
}
