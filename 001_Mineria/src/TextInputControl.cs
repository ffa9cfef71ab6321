/*
 * Wraps a UI prefab that pairs a UIInput with a child UILabel, and gets or sets the input value
 * and the label text. Both components are looked up once in the constructor.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed class TextInputControl : UIControl
{
    private UIInput input;

    private UILabel label;

    public TextInputControl(GameObject parent) : base(StringTable.Get2(1990721531), parent)
    {
        this.input = this.UIObject.GetComponent<UIInput>();
        this.label = this.UIObject.GetChild<UILabel>(StringTable.Get2(1990719329));
    }

    public string GetInputValue()
    {
        return this.input.value;
    }

    public void SetInputValue(string A_1)
    {
        this.input.value = A_1;
    }

    public string GetLabelText()
    {
        return this.label.text;
    }

    public void SetLabelText(String A_1)
    {
        this.label.text = A_1;
    }
}
