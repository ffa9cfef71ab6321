/*
 * Per-character filter for an NGUI UIInput: Start hooks Validate into the input's onValidate, and
 * Validate keeps, rewrites or refuses each typed character by the mode set in logic. Some modes
 * change letter case, and Name mode looks at the characters around the insertion point.
 */
using UnityEngine;
[AddComponentMenu("NGUI/Interaction/Input Validator")]
[RequireComponent(typeof(UIInput))]
public sealed partial class UIInputValidator : MonoBehaviour {
    public ValidationMode logic;
    /// <summary>
    /// RequireComponent keeps a UIInput on the object, so GetComponent finds one; the filter
    /// applies only once Start has run.
    /// </summary>
    private void Start() {
        this.GetComponent<UIInput>().onValidate = new UIInput.OnValidate(this.Validate);
    }
    /// <summary>
    /// Returns the character to insert, possibly with its case changed, or '\0' when no branch of
    /// the chosen mode accepts it.
    /// </summary>
    private char Validate(string text, int pos, char ch) {
        if (this.logic == ValidationMode.None || !base.enabled) {
            return ch;
        }
        if (this.logic == ValidationMode.Integer) {
            if (ch >= '0' && ch <= '9') {
                return ch;
            }
            // Here and in Float mode, a minus is kept only at position 0, and only while the text
            // lacks the string looked up from the table.
            if (ch == '-' && pos == 0 && !text.Contains(StringTable.Get2(1990692821))) {
                return ch;
            }
        } else if (this.logic == ValidationMode.Float) {
            if (ch >= '0' && ch <= '9') {
                return ch;
            }
            if (ch == '-' && pos == 0 && !text.Contains(StringTable.Get2(1990692821))) {
                return ch;
            }
            // A dot is kept only while the text lacks a second table string.
            if (ch == '.' && !text.Contains(StringTable.Get2(1990630315))) {
                return ch;
            }
        } else if (this.logic == ValidationMode.Alphanumeric) {
            if (ch >= 'A' && ch <= 'Z') {
                return ch;
            }
            if (ch >= 'a' && ch <= 'z') {
                return ch;
            }
            if (ch >= '0' && ch <= '9') {
                return ch;
            }
        } else if (this.logic == ValidationMode.Username) {
            if (ch >= 'A' && ch <= 'Z') {
                // Uppercase becomes lowercase: 'C' is 67, and 67 - 65 + 97 = 99, which is 'c'.
                return (char) ((int) ch - 65 + 97);
            }
            if (ch >= 'a' && ch <= 'z') {
                return ch;
            }
            if (ch >= '0' && ch <= '9') {
                return ch;
            }
        } else if (this.logic == ValidationMode.Name) {
            // c is the character at pos and c2 the one after it, both clamped into the text.
            // Appending to "Ann" at pos 3 gives c = c2 = 'n', and empty text gives a space and a
            // newline.
            char c = ((text.Length <= 0) ? ' ' : text[Mathf.Clamp(pos, 0, text.Length - 1)]);
            char c2 = ((text.Length <= 0) ? '\n' : text[Mathf.Clamp(pos + 1, 0, text.Length - 1)]);
            if (ch >= 'a' && ch <= 'z') {
                // After a space, or in empty text, a lowercase letter is capitalized: 'j' is 106,
                // and 106 - 97 + 65 = 74, which is 'J'.
                if (c == ' ') {
                    return (char) ((int) ch - 97 + 65);
                }
                return ch;
            } else {
                if (ch >= 'A' && ch <= 'Z') {
                    // Capitals stay only after an apostrophe or a space; otherwise they are
                    // lowered, so 'B' typed after "Ann" becomes 'b'.
                    switch (c) {
                    case '\'':
                    case ' ':
                        return ch;
                    }
                    return (char) ((int) ch - 65 + 97);
                }
                if (ch == '\'') {
                    // An apostrophe needs c to be neither an apostrophe nor a space, c2 not to be
                    // an apostrophe, and the text to lack a third table string.
                    switch (c) {
                    case '\'':
                    case ' ':
                        break;
                    default:
                        if (c2 != '\'' && !text.Contains(StringTable.Get2(1990630307))) {
                            return ch;
                        }
                        break;
                    }
                } else if (ch == ' ' && c != ' ' && c != '\'' && c2 != ' ' && c2 != '\'') {
                    return ch;
                }
            }
        } else if (this.logic == ValidationMode.AlphanumericWithDot) {
            if (ch >= 'a' && ch <= 'z') {
                return ch;
            }
            if (ch >= 'A' && ch <= 'Z') {
                return ch;
            }
            if (ch >= '0' && ch <= '9') {
                return ch;
            }
            if (ch == '.') {
                return ch;
            }
        } else if (this.logic == ValidationMode.AlphanumericWithDotAndHash) {
            if (ch >= 'a' && ch <= 'z') {
                return ch;
            }
            if (ch >= 'A' && ch <= 'Z') {
                return ch;
            }
            if (ch >= '0' && ch <= '9') {
                return ch;
            }
            if (ch == '.' || ch == '#') {
                return ch;
            }
        } else if (this.logic == ValidationMode.PrintableAscii && ch >= '!' && ch <= '~') {
            return ch;
        }
        return '\0';
    }
}
