using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Panel of the options dialog's Water tab.
/// </summary>
public sealed class OptionOneControl : UIControl
{
    public OptionOneControl(GameObject parent) : base("OptionOneControl", parent) { }
}

/// <summary>
/// Panel of the options dialog's Air tab.
/// </summary>
public sealed class OptionThreeControl : UIControl
{
    public OptionThreeControl(GameObject parent) : base("OptionThreeControl", parent) { }
}
