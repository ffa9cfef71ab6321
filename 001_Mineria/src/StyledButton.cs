/*
 * Builds NGUI buttons from a ButtonOption. Create instantiates the control under a string-table
 * name, sets its background sprite from the style, then applies the caption and width.
 * CreateOption and CreateOptions make option values with a width of 360, for one caption or for
 * many. The caption label is looked up once in the constructor and reused by GetCaption and
 * SetCaption. Width reads and writes the UIWidget on the root object.
 */
using Mineria.GUI;
using UnityEngine;

public sealed partial class StyledButton: UIControl {
    private UILabel _captionLabel;

    public StyledButton(string name,GameObject parent): base(name,parent) {
        // The caption label is looked up only once, here, and every later caption read or write
        // goes through this field.
        _captionLabel=UIObject.FindChildComponentByName<UILabel>(StringTable.Get2(1990699542));
    }
    public static StyledButton Create(StyledButton.ButtonOption option,GameObject parent) {
        StyledButton button=new StyledButton(StringTable.Get2(1990715880),parent);
        // Styles outside these four keep the prefab's sprite.
        switch(option.Style) {
            case ButtonStyle.Info:
                button.UIObject.GetComponent<UISprite>().spriteName=StringTable.Get2(1990700529);
                break;

            case ButtonStyle.Good:
                button.UIObject.GetComponent<UISprite>().spriteName=StringTable.Get2(1990700740);
                break;

            case ButtonStyle.Warning:
                button.UIObject.GetComponent<UISprite>().spriteName=StringTable.Get2(1990700509);
                break;

            case ButtonStyle.Bad:
                button.UIObject.GetComponent<UISprite>().spriteName=StringTable.Get2(1990706702);
                break;
        }
        button.SetCaption(option.Caption);
        // A width of zero or less falls back to 360, the CreateOption default.
        button.SetWidth(option.Width<=0?360:option.Width);
        return button;
    }

    public static StyledButton.ButtonOption CreateOption(string caption,ButtonStyle style) {
        return new StyledButton.ButtonOption { Style=style,Caption=caption,Width=360 };
    }

    public static StyledButton.ButtonOption[] CreateOptions(string[] captions,ButtonStyle style) {
        StyledButton.ButtonOption[] options=new StyledButton.ButtonOption[captions.Length];
        for(int i=0;i<captions.Length;i++) {
            // The ref local writes the struct into the array slot itself. An empty captions array
            // gives an empty result.
            ref StyledButton.ButtonOption option=ref options[i];
            // Every option shares the same style and width 360: two captions give two options that
            // differ only in caption.
            option=CreateOption(captions[i],style);
        }
        return options;
    }

    public int GetWidth() {
        // Width comes from the root object's UIWidget, the same component SetWidth changes.
        return UIObject.GetComponent<UIWidget>().width;
    }

    public void SetWidth(int width) {
        UIObject.GetComponent<UIWidget>().width=width;
    }

    public string GetCaption() {
        return _captionLabel.text;
    }

    public void SetCaption(string caption) {
        _captionLabel.text=caption;
    }
    /// <summary>
    /// default(ButtonOption) has style Normal, a null caption and width 0.
    /// </summary>
    public struct ButtonOption {
        public ButtonStyle Style;
        public string Caption;
        public int Width;
    }
}
