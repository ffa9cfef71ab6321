/*
 * Parses a message string into a scheme, a path and URL-unescaped arguments, using separators read
 * from StringTable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public struct UniWebViewMessage {
    public string rawMessage {
        get;
        private set;
    }
    public string scheme {
        get;
        private set;
    }
    public string path {
        get;
        private set;
    }
    public Dictionary<string, string> args {
        get;
        private set;
    }
    public UniWebViewMessage(string message) {
			this = default(UniWebViewMessage);
			this.rawMessage = message;
			string[] array = message.Split(new string[] { StringTable.Get2(1990630173) }, StringSplitOptions.None);
			// With fewer than two pieces it logs and returns, leaving scheme, path and args null.
			if (array.Length < 2) {
				UnityEngine.Debug.LogError(StringTable.Get2(1990630207) + message);
				return;
			}
			this.scheme = array[0];
			// The remaining pieces are joined with no separator, so pieces A, B and C give the
			// text BC.
			string text = string.Empty;
			int i;
			for (i = 1; i < array.Length; i++)
			{
				text += array[i];
			}
			string[] array2 = text.Split(StringTable.Get2(1990630167)[0]);
			this.path = array2[0];
			this.args = new Dictionary<string, string>();
			if (array2.Length > 1)
			{
				// Only the text between the first and any second path separator is read as the
				// argument list.
				string[] array3 = array2[1].Split(StringTable.Get2(1990630191)[0]);
				for (i = 0; i < array3.Length; i++)
				{
					string text2 = array3[i];
					string[] array4 = text2.Split(StringTable.Get2(1990630183)[0]);
					// Pairs without a value are skipped, and a repeated key keeps its last value.
					if (array4.Length > 1)
					{
						this.args[array4[0]] = WWW.UnEscapeURL(array4[1]);
					}
				}
			}
    }
}
