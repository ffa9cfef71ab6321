/*
 * Keeps a UILabel's true-type font matched to the current language. Start caches the label and
 * applies a font, and later enables reapply it. OnLocalize reapplies only when the language
 * differs from the one last applied.
 */
using UnityEngine;

namespace Mineria.GUI
{
	public class FontLocalize : MonoBehaviour
	{
		public string Tag;
		public bool AutoSwitchFont = true;

		private UILabel _label;
		private string _language;
		private bool _started;


		private void OnLocalize()
		{
			if (_language != LocalizationLanguage.CurrentLanguage)
			{
				Localize();
			}	
		}

		private void OnEnable()
		{
			if (_started)
			{
				Localize();
			}
		}

		private void Start()
		{	
			_started = true;

			_label = GetComponent<UILabel>();
			Localize();
		}


		public void Localize()
		{
			if (_label != null && AutoSwitchFont)
			{
				_language = LocalizationLanguage.CurrentLanguage;
				FontLocalization.FontData fd = FontLocalization.Instance[_language, Tag];
				// A null result leaves the label's existing font in place.
				if (fd != null)
				{	
					_label.trueTypeFont = fd.Font;
				}
			}

			UiRefresh.SnapToPixels(transform);
		}
	}
}
