/*
 * Keeps a panel of crystal, mithril and gold displays in step with a PlayerCity. The constructor
 * pushes the city's storage values into hbx, hbz and hcb and its amounts into hbw, hby and hca. It
 * then finds one slider per resource for the locked share. It also wires each resource button to a
 * DialogManager.egs call with Navigation.Destination.Resource and index 0, 1 or 2. After that,
 * OnCityPropertyChanged updates only the parts whose property names arrived, and RefreshLockedBars
 * shows or hides all three sliders together depending on whether the city is under attack.
 */
using System;
using SH.GUI.Control;
using GameHost.GUI.Dialog;
using UnityEngine;
using Mineria.Data;

public sealed class ResourceBarsPanel : ViewBase
{
	private PlayerCity city;
	private UISlider crystalBar;
	private UISlider mithrilBar;
	private UISlider goldBar;

	public ResourceBarsPanel(PlayerCity data, GameObject instance) : base(instance)
	{
		this.city = data;
		// _DisposeInternal removes this handler; without it, the city keeps calling into a
		// disposed panel.
		this.city.PropertyChanged += this.OnCityPropertyChanged;

		// RefreshLockedBars is not called here, so slider visibility and bar sprites keep their
		// prefab state until a storage change or the last watched property arrives.
		this.hbx(this.city.CrystalStorage);
		this.hbz(this.city.MithrilStorage);
		this.hcb(this.city.GoldStorage);

		this.hbw(this.city.Crystal);
		this.hby(this.city.Mithril);
		this.hca(this.city.Gold);

		// The first path segments are the same table entries that OnCityPropertyChanged later
		// matches as property names.
		this.crystalBar = instance.GetChild<UISlider>(StringTable.Get2(1990697941), StringTable.Get2(1990714373));
		this.mithrilBar = instance.GetChild<UISlider>(StringTable.Get2(1990697981), StringTable.Get2(1990714373));
		this.goldBar = instance.GetChild<UISlider>(StringTable.Get2(1990697867), StringTable.Get2(1990714373));

		// The three handlers differ only in the third argument, 0, 1 or 2, in crystal, mithril,
		// gold order.
		UIEventListener.VoidDelegate handler1 = (obj) => 
		{
			DialogManager.egs(FullScreenDialog.ShowBlue(), 9, 0, null, Navigation.Destination.Resource); 
		};
		instance.GetChild(StringTable.Get2(1990697941), StringTable.Get2(1990712304)).
					GetEventListener().onClick = handler1;

		UIEventListener.VoidDelegate handler2 = (obj) => 
		{
			DialogManager.egs(FullScreenDialog.ShowBlue(), 9, 1, null, Navigation.Destination.Resource); 
		};
		instance.GetChild(StringTable.Get2(1990697981), StringTable.Get2(1990712304)).
					GetEventListener().onClick = handler2; 

		UIEventListener.VoidDelegate handler3 = (obj) => 
		{
			DialogManager.egs(FullScreenDialog.ShowBlue(), 9, 2, null, Navigation.Destination.Resource); 
		};
		instance.GetChild(StringTable.Get2(1990697867), StringTable.Get2(1990712304)).
					GetEventListener().onClick = handler3;
	}

	protected override void _DisposeInternal()
	{
		if (this.city != null)
		{
			this.city.PropertyChanged -= this.OnCityPropertyChanged;
			this.city = null;
		}
	}

	private void RefreshLockedBars()
	{
		if (this.city.IsUnderAttack)
		{
			this.crystalBar.gameObject.SetActive(true);
			this.mithrilBar.gameObject.SetActive(true);
			this.goldBar.gameObject.SetActive(true);

			// Each slider shows the locked share of storage; for example, 300 locked of 1200
			// storage gives 0.25. With zero storage the float division yields Infinity, or NaN for
			// 0/0, instead of throwing.
			this.crystalBar.value = (float)this.city.LockedCrystal / (float)this.city.CrystalStorage;
			this.mithrilBar.value = (float)this.city.LockedMithril / (float)this.city.MithrilStorage;
			this.goldBar.value = (float)this.city.LockedGold / (float)this.city.GoldStorage;

			// An available amount of zero or below switches the bar to one shared sprite entry;
			// otherwise the resource's own sprite is used.
			SetBarSprite(hbn, this.city.CrystalAvailable <= 0 ? StringTable.Get2(1990714403) : StringTable.Get2(1990714386));
			SetBarSprite(hbo, this.city.MithrilAvailable <= 0 ? StringTable.Get2(1990714403) : StringTable.Get2(1990714418));
			SetBarSprite(hbp, this.city.GoldAvailable <= 0 ? StringTable.Get2(1990714403) : StringTable.Get2(1990715329));
		}
		else
		{
			this.crystalBar.gameObject.SetActive(false);
			this.mithrilBar.gameObject.SetActive(false);
			this.goldBar.gameObject.SetActive(false);

			// Outside an attack the sliders are hidden and the normal sprites are restored
			// whatever the available amounts are.
			SetBarSprite(hbn, StringTable.Get2(1990714386));
			SetBarSprite(hbo, StringTable.Get2(1990714418));
			SetBarSprite(hbp, StringTable.Get2(1990715329));
		}
	}

	private void SetBarSprite(ResourceAnimation resAnim, string name)
	{
		// The cast throws if Progress is not a UIProgressBar; a foreground that is not a UISprite
		// is skipped silently.
		UISprite sprite = ((UIProgressBar)resAnim.Progress).foregroundWidget as UISprite;
		if (sprite != null)
		{
			sprite.spriteName = name;
		}
	}

	private void OnCityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
	{
		// The checks are not else-if, so one event can run several blocks, and RefreshLockedBars
		// can run more than once.
		Mineria.Data.PropertyNameCollection properties = new Mineria.Data.PropertyNameCollection(args);

		if (properties.Contains(StringTable.Get2(1990697941)))
		{
			this.hbw(this.city.Crystal);
			// An amount change sets the depleted sprite even outside an attack, but it leaves the
			// sliders alone.
			this.SetBarSprite(hbn, this.city.CrystalAvailable <= 0 ? StringTable.Get2(1990714403) : StringTable.Get2(1990714386));
		}

		if (properties.Contains(StringTable.Get2(1990697981)))
		{
			this.hby(this.city.Mithril);
			this.SetBarSprite(hbo, this.city.MithrilAvailable <= 0 ? StringTable.Get2(1990714403) : StringTable.Get2(1990714418));
		}

		if (properties.Contains(StringTable.Get2(1990697867)))
		{
			this.hca(this.city.Gold);
			this.SetBarSprite(hbp, this.city.GoldAvailable <= 0 ? StringTable.Get2(1990714403) : StringTable.Get2(1990715329));
		}

		if (properties.Contains(StringTable.Get2(1990715344)))
		{
			this.hbx(this.city.CrystalStorage);
			this.RefreshLockedBars();
		}

		if (properties.Contains(StringTable.Get2(1990715365)))
		{
			this.hbz(this.city.MithrilStorage);
			this.RefreshLockedBars();
		}

		if (properties.Contains(StringTable.Get2(1990715274)))
		{
			this.hcb(this.city.GoldStorage);
			this.RefreshLockedBars();
		}

		// This name triggers only a slider and sprite refresh, with no value pushed to the base
		// view.
		if (properties.Contains(StringTable.Get2(1990715292)))
		{
			this.RefreshLockedBars();
		}
	}
}
