/*
 * Shows a prefab as floating text under a parent and sets the same string on every TextMesh on it
 * and its children. Each frame it slides the object from the start to the end position over the
 * duration. In the second half it fades alpha linearly to zero, then destroys the object. Update
 * depends on the fields that Show fills in, so instances are meant to come from Show.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SH.GUI.Control {
	public class FloatingText : MonoBehaviour {
		Vector3 _startPos;
		Vector3 _endPos;
		float _startTime;
		float _duration;
		List<TextMesh> _rgText;

		public static FloatingText Show(string sPrefab, string sText, Transform pParent, Vector3 startPos, Vector3 endPos, Vector3 rotate, Vector3 scale, float duration) {
			GameObject go = ReferenceUtil.LoadPrefab(sPrefab);
			go.transform.parent = pParent;
			go.transform.localPosition = startPos;
			go.transform.localScale = scale;
			go.transform.localRotation = Quaternion.Euler(rotate);
			FloatingText ft = go.AddComponent<FloatingText>();
			ft._startPos = startPos;
			ft._endPos = endPos;
			ft._startTime = Time.time;
			ft._duration = duration;
			ft._rgText = new List<TextMesh>();
			TextMesh[] rgText = go.GetComponents<TextMesh>();
			if (null != rgText) {
				ft._rgText.AddRange(rgText);
			}
			rgText = go.GetComponentsInChildren<TextMesh>();
			if (null != rgText) {
				ft._rgText.AddRange(rgText);
			}
			for (int n = 0; n < ft._rgText.Count; ++n) {
				ft._rgText[n].text = sText;
			}
			return ft;
		}
		void Update() {
			if (_startTime + _duration > Time.time) {
				// This is the elapsed fraction, from 0 to 1; e.g. duration 2 s and 1.5 s elapsed
				// gives 0.75, so alpha becomes (1 - 0.75) * 2 = 0.5.
				float scale = ((Time.time - _startTime) / _duration);
				transform.localPosition = Vector3.Lerp(_startPos, _endPos, scale);
				if (scale > 0.5f) {
					for (int n = 0; n < _rgText.Count; ++n) {
						var clr = _rgText[n].color;
						_rgText[n].color = new Color(clr.r, clr.g, clr.b, (1 - scale) * 2f);
					}
				}
			} else {
				enabled = false;
				Destroy(this.gameObject);
			}
		}
	}
}
