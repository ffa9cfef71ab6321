/*
 * Holds a text key with nested parameter phrases and turns them into a localized, formatted
 * string. Localize looks the key up, rewrites the Java-style specifiers of the result into .NET
 * format markers, localizes each parameter recursively and fills the markers in. A key with no
 * entry is used as literal text.
 */
using System;
using System.Text.RegularExpressions;

namespace Mineria.GUI
{
	public class LocalizedStringPhrase
	{
		/// <summary>
		/// The JSON data uses the short serialized names "A" and "B" for Text and Params.
		/// </summary>
		[fastJSON.SerializedName("A")]
		public string Text;

		[fastJSON.SerializedName("B")]
		public LocalizedStringPhrase[] Params;


        /// <summary>
        /// Rewrites Java specifiers to zero-based "{N}" markers. Unindexed specifiers are numbered
        /// by their own counter, so "%2$s %s %d" gives "{1} {0} {1}".
        /// </summary>
        public static string JavaFormatToCSharp(string javaFormat)
        {
            // handle %1$s 
            int idx = 1;
			Regex pat = new Regex(REGEX_JAVA_FORMAT);
			return pat.Replace(javaFormat, (m) => { 
	            int realIndex = 0;
	            foreach (Group g in m.Groups) 
	            {
	                // Group 1 holds an explicit index such as "2$". The whole match ends with a
	                // conversion letter, never with "$", so only that group can set realIndex.
	                if (g.Length > 0 && g.Value.EndsWith("$")) 
	                {
	                    if (int.TryParse(g.Value.Substring(0, g.Value.Length - 1), out realIndex))
	                    {
	                        break;
	                    }
	                }
	            }

	           	if (realIndex <= 0) 
	           	{
	                realIndex = idx;
	                idx++;
	           	}
                	
	            return "{" + Math.Max(0, realIndex - 1) + "}";
			});
		}

		public const string REGEX_JAVA_FORMAT = @"%(\d+\$)?[-#+0,( ]?\d*(.\d+)?([bBhHsScCdoxXeEfgGaA]|[tT][HIklMSLNpzZsQBbhAaCYyjmdeRTrDFc])";

        public string Localize()
        {
            string res = _GetLocalizedString(this.Text);

            if (Params != null && Params.Length > 0)
            {
                res = JavaFormatToCSharp(res);
                string[] strParams = new string[Params.Length];
                for (int i = 0; i < Params.Length; ++i)
                {
                    strParams[i] = Params[i].Localize();
                }
                // Every marker index must be below Params.Length, or string.Format throws a
                // FormatException.
                res = string.Format(res, strParams);
            }

            return res;
        }
        
        private string _GetLocalizedString(string text)
		{
			string localizeText = text;
			if (Localization.Exists(text))
			{
				localizeText = Localization.Get(text);
			}
	
			return localizeText;
		}
	}
}
