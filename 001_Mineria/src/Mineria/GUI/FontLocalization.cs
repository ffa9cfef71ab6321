using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>  
	/// 		Help you use different language font
	///  </summary>  
	public class FontLocalization : MonoBehaviour
	{
		[Serializable]
		public class FontSetting
		{
			/// <summary>
			///		The language of font.
			/// </summary>
			public string Language;

			/// <summary>
			///		The path of global resource for font.
			/// </summary>
			public string FontPath;

			/// <summary>
			///		Unoptional, one language can have several fonts, this is using to identify the font.
			///		If there have any font with this tag are using, will display this font.
			///		You could set undefined or wrong tag, in this case, first font in FontSetting will be picked.
			/// </summary>
			public string Tag;

			/// <summary>
			///		DynamicFont are scalable, but global font can't, so we need to adjust the scale.
			/// </summary>
			public float Scale = 1.0f;
			
			/// <summary>
			///		Please set scale first, 
			/// </summary>
			public Vector3 Offset = Vector3.zero;
		}

		/// <summary>
		/// Entries are matched by lowercased Language. The first entry listed for a language is
		/// also that language's fallback font.
		/// </summary>
		public FontSetting[] Fonts;

		public class FontData
		{
			public Font Font;
			public float Scale;
			public Vector3 Offset;
		}


		private string _language;
		private Dictionary<string, FontData> _mapFonts;


		private void Start()
		{
		}


		/// <summary>
		///		Please set language and optional tag, and then get it.
		/// </summary>
		public FontData this [string a]
		{
			get
			{
				return this[a, null];
			}
		}

		/// <summary>
		/// Looks up a font by language a and tag b. An empty tag means the language's primary font.
		/// Returns null when the language has no entries. a must not be null.
		/// </summary>
		public FontData this [string a, string b]
		{
			get
			{
				FontData res = null;
				a = a.ToLower();
				b = (!string.IsNullOrEmpty(b)) ? b.ToLower() : a;

				// Init dictionary
				if (_mapFonts == null)
				{
					lock(this)
					{
						if (_mapFonts == null)
						{
							_mapFonts = new Dictionary<string, FontData>();
						}
					}
				}

				// Init property font
				if (_language != a)
				{
					// The map is rebuilt only when the language changes, so edits to Fonts after a
					// lookup take effect on the next language switch.
					lock(this)
					{
						if (_language != a)
						{
							_mapFonts.Clear();
							foreach (var font in Fonts)
							{
								// Normalizes the entries in place so that comparisons are
								// case-insensitive.
								font.Language = font.Language.ToLower();
								font.Tag = !string.IsNullOrEmpty(font.Tag) ? font.Tag.ToLower() : font.Language;
								if (font.Language == a)
								{
									Font f = Resources.Load(font.FontPath) as Font;
									// Tags must be unique within a language. A repeated tag, or an
									// untagged entry after the first, makes Add throw.
									_mapFonts.Add(font.Tag, new FontData { Font = f, Scale = font.Scale, Offset = font.Offset });

									// Even there have many font mapping to one language, use first font as primary font(tag#0).
									if (!_mapFonts.ContainsKey(font.Language))
									{
										_mapFonts.Add(font.Language, new FontData { Font = f, Scale = font.Scale, Offset = font.Offset });
									}
								}
							}
							_language = a;
						}
					}
				}

				// pull font
				if (_mapFonts.ContainsKey(b))
				{
					res = _mapFonts[b];
				}
				else if (_mapFonts.ContainsKey(a))
				{
					// For an unknown tag, fall back to the first font listed for the language.
					res = _mapFonts[a];
				}

				return res;
			}
		}







		private static FontLocalization s_instance;
		public static FontLocalization Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = ReferenceUtil.GetOrCreateSingleton<FontLocalization>();
				}
				return s_instance;
			}
		}
	}
}
