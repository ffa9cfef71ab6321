/*
 * Loads a prefab by name under the given parent and exposes its slider and a label drawn twice, as
 * text and shadow. The slider width is fixed at 250 on construction. Disposal drops the references
 * and destroys the root.
 */
using UnityEngine;

public sealed class SliderWidget : Mineria.Data.DisposableObject
{
	private GameObject root;
	private TextMesh label;
	private TextMesh labelShadow;
	private Mineria.GUI.UI3DSlider slider;

	public SliderWidget(string name, Transform parent)
	{
		this.root = ReferenceUtil.LoadPrefab(name);

		this.root.transform.parent = parent;

		this.label = this.root.FindChildComponentByName<TextMesh>(StringTable.Get2(1990712296));
		this.labelShadow = this.root.FindChildComponentByName<TextMesh>(StringTable.Get2(1990712486));
		this.slider = this.root.GetChild<Mineria.GUI.UI3DSlider>(StringTable.Get2(1990712499));
		this.slider.Width = 250;
	}

	public GameObject GetRoot()
	{
		return this.root;
	}

	public Mineria.GUI.UI3DSlider GetSlider()
	{
		return this.slider;
	}

	public string GetLabelText()
	{
		return this.label.text;
	}

	public void SetLabelText(string value)
	{
		// The chained assignment writes the same string to both meshes so the shadow always
		// matches; GetLabelText reads only the main label.
		this.label.text = this.labelShadow.text = value;
	}

	protected override void _DisposeInternal()
	{
		this.slider = null;
		this.label = null;
		this.labelShadow = null;

		// The root goes last, after the child references are cleared.
		ReferenceUtil.DestroyAndClear(ref this.root);
	}
}
