/*
 * Wraps a UI object that has Title and Text child labels. It exposes their text, the text colour
 * and the root widget through getters and setters. The second constructor uses the default
 * RulesOverview object.
 */
using Mineria.GUI;
using Mineria.Network;

using UnityEngine;

public sealed class LabeledControl2 : UIControl
{
    private UIWidget _alliance;
    private UILabel _titleLabel;
    private UILabel _textLabel;

    public LabeledControl2(string name, GameObject parent)
        : base(name, parent)
    {
        this.Initialize();
    }

    public LabeledControl2(GameObject parent)
        : base("RulesOverview", parent)
    {
        this.Initialize();
    }

    public UIWidget GetWidget()
    {
        return _alliance;
    }

    public string GetTitle()
    {
        return _titleLabel.text;
    }

    public void SetTitle(string title)
    {
        _titleLabel.text = title;
    }

    public string GetSubtitle()
    {
        return _textLabel.text;
    }

    public void SetSubtitle(string text)
    {
        _textLabel.text = text;
    }

    public Color GetSubtitleColor()
    {
        return _textLabel.color;
    }

    public void SetSubtitleColor(Color color)
    {
        _textLabel.color = color;
    }

    /// <summary>
    /// Runs from both constructors, so every accessor relies on these children having been found.
    /// </summary>
    private void Initialize()
    {
        _titleLabel = this.UIObject.GetChild<UILabel>("Title");
        _textLabel = this.UIObject.GetChild<UILabel>("Text");
        _alliance = this.UIObject.GetComponent<UIWidget>();
    }
}
