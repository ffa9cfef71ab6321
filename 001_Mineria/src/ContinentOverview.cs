/*
 * Builds one clickable object per registry continent under a sections child, laid out on the
 * continents' own grid relative to the smallest X and Y. A click goes through OnSectionClicked to
 * the handler set by SetSectionSelectedHandler. SetContinent records the current continent and
 * hides its object. GetContinentAt turns a local point back into grid coordinates and looks the
 * continent up in the registry.
 */
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// All continents side by side, one button per continent in the child 1990718023, each a
/// continent's width of sections (128 px each) from the origin, the smallest X and Y.
/// </summary>
public sealed class ContinentOverview : UIControl
{
	public delegate void SectionSelectedHandler(Continent continent);

	public ContinentOverview(GameObject parent, Continent continent) : base(ContinentMapView.NewChild(parent, typeof(ContinentOverview).Name))
	{
		this.sections = ContinentMapView.NewChild(this.UIObject, StringTable.Get2(1990718023));
		this.buttons = new Dictionary<Continent, GameObject>();
		this.origin = new Point();
		// The first continent seeds both minimums; with no continents the origin stays at the
		// default Point.
		bool first = true;
		foreach (Continent item in ContinentRegistry.Current.Continents)
		{
			if (first || item.X < this.origin.X)
			{
				this.origin.X = item.X;
			}
			if (first || item.Y < this.origin.Y)
			{
				this.origin.Y = item.Y;
			}
			first = false;
		}
		foreach (Continent item in ContinentRegistry.Current.Continents)
		{
			// A per-iteration copy, so each click closure keeps its own continent.
			Continent target = item;
			GameObject button = ContinentMapView.NewChild(this.sections, item.ID);
			// E.g. X 3, origin 1, 8 sections wide: (3-1)*8*128 = 2048 px.
			button.transform.localPosition = new Vector3((float)((item.X - this.origin.X) * this.SectionWidth()), (float)((item.Y - this.origin.Y) * this.SectionHeight()), 0f);
			UIEventListener.Get(button).onClick = (GameObject go) => this.OnSectionClicked(target);
			// Dictionary.Add throws if the same continent appears twice.
			this.buttons.Add(item, button);
		}
		this.SetContinent(continent);
	}

	public Point GetOrigin()
	{
		return this.origin;
	}

	/// <summary>
	/// local is a point in the sections child; null where no continent lies.
	/// </summary>
	public Continent GetContinentAt(Vector3 local)
	{
		// Floor sends negative offsets to the cell before the origin; e.g. local.x 1500 with 1024
		// px width gives origin X + 1.
		long x = this.origin.X + (long)System.Math.Floor(local.x / this.SectionWidth());
		long y = this.origin.Y + (long)System.Math.Floor(local.y / this.SectionHeight());
		foreach (Continent item in ContinentRegistry.Current.Continents)
		{
			if (item.X == x && item.Y == y)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Only the given continent's button is dimmed out, so the others stay selectable.
	/// </summary>
	public void SetContinent(Continent continent)
	{
		this.current = continent;
		foreach (KeyValuePair<Continent, GameObject> pair in this.buttons)
		{
			pair.Value.SetActive(pair.Key != continent);
		}
	}

	public void SetZoom(float zoom)
	{
		// Keeps the current y:x scale ratio; e.g. scale (2, 1) and zoom 4 give (4, 2). The Max
		// guards against dividing by zero.
		this.UIObject.transform.localScale = new Vector3(zoom, zoom * this.UIObject.transform.localScale.y / Mathf.Max(this.UIObject.transform.localScale.x, 0.0001f), 1f);
	}

	public void SetSectionSelectedHandler(SectionSelectedHandler handler)
	{
		this.handler = handler;
	}

	private void OnSectionClicked(Continent continent)
	{
		if (this.handler != null && continent != this.current)
		{
			this.handler(continent);
		}
	}

	protected override void _DisposeInternal()
	{
		UnityEngine.Object.Destroy(this.UIObject);
		base._DisposeInternal();
	}

	private float SectionWidth()
	{
		return ContinentRegistry.Current.ContinentSectionWidth * 128f;
	}

	private float SectionHeight()
	{
		return ContinentRegistry.Current.ContinentSectionHeight * 128f;
	}

	private GameObject sections;

	private Dictionary<Continent, GameObject> buttons;

	private Point origin;

	private Continent current;

	private SectionSelectedHandler handler;
}
