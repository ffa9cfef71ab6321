using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The resources a spy saw: crystal, mithril, gold and powder in the view's labels in that
/// order; a value below zero (not seen) hides its label.
/// </summary>
public sealed class ResourceDisplay : UIControl
{
    public ResourceDisplay(GameObject attach) : base(attach)
    {
    }

    private void SetValue(int index, long value)
    {
        UILabel[] labels = UIObject.GetComponentsInChildren<UILabel>();
        if (index < labels.Length)
        {
            labels[index].gameObject.SetActive(value >= 0L);
            labels[index].text = value.ToString("#,0");
        }
    }

    public void SetCrystal(long value) { SetValue(0, value); }
    public void SetMithril(long value) { SetValue(1, value); }
    public void SetGold(long value) { SetValue(2, value); }
    public void SetPowder(long value) { SetValue(3, value); }

    /// <summary>
    /// Shows or hides the energy (powder) part and the storage capacity part.
    /// </summary>
    public void SetEnergyVisible(bool visible)
    {
        UILabel[] labels = UIObject.GetComponentsInChildren<UILabel>(true);
        if (labels.Length > 3)
            labels[3].gameObject.SetActive(visible);
    }

    public void SetCapacityVisible(bool visible)
    {
        UISlider capacity = UIObject.GetComponentInChildren<UISlider>();
        if (capacity != null)
            capacity.gameObject.SetActive(visible);
    }
}
