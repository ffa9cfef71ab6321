/*
 * Fills a host UIWidget with a vertical column of RequirementIcon rows for one RequirementSpec.
 * SetRequirement rebuilds only when a different value is set. Rebuild destroys the old icons, then
 * adds rows in a fixed order: the building row first, then one row per gtm entry, then crystal,
 * mithril and gold rows for positive amounts. Each row passes goz a flag for whether
 * Player.Current's main city, technologies or stock meet that part. The rows are then positioned
 * and the host height is resized to fit them. Disposal destroys the icons.
 */
using System.Collections.Generic;
using Mineria.Data;
using SH.Model;
using UnityEngine;

public sealed class RequirementIconPanel : DisposableObject
{
	public RequirementIconPanel(UIWidget widget)
	{
		this.host = widget;
		this.icons = new List<RequirementIcon>();
	}

	public UIWidget GetHost()
	{
		return this.host;
	}

	public RequirementSpec GetRequirement()
	{
		return this.requirement;
	}

	public void SetRequirement(RequirementSpec value)
	{
		// Setting null clears the icons through Rebuild and adds none.
		if (this.requirement != value)
		{
			this.requirement = value;
			this.Rebuild();
		}
	}

	protected override void _DisposeInternal()
	{
		this.ClearIcons();
	}

	private void ClearIcons()
	{
		for (int i = 0; i < this.icons.Count; i++)
		{
			ReferenceUtil.DestroySafely<RequirementIcon>(this.icons[i]);
		}
		this.icons.Clear();
	}

	private void Rebuild()
	{
		// The previous icons are destroyed before new ones are made, so repeated rebuilds do not
		// stack rows.
		this.ClearIcons();
		if (this.requirement != null)
		{
			// The building record is looked up by gtl.efi and gtl.efj. The same pair feeds the
			// city check, and efj also fills the label.
			RecordRange building = BuildingDatabase.Current.GetRecord(this.requirement.gtl.efi, this.requirement.gtl.efj);
			RequirementIcon icon = new RequirementIcon(this.host.gameObject);
			icon.goy(string.Format(Localization.Get(StringTable.Get2(1990715520)), building.Name, this.requirement.gtl.efj));
			icon.goz(Player.Current.MainCity.bvy(this.requirement.gtl.efi, this.requirement.gtl.efj));
			icon.kgu().spriteName = StringTable.Get2(1990715581);
			icon.kgu().width = 88;
			icon.kgu().height = 84;
			this.icons.Add(icon);
			if (this.requirement.gtm != null)
			{
				int i;
				// One row is added per gtm entry, resolved through RequirementRegistry.exa with
				// that entry's gdk and gdl. gdl is shown in the label.
				for (i = 0; i < this.requirement.gtm.Length; i++)
				{
					RequirementSpec tech = RequirementRegistry.Current.exa(this.requirement.gtm[i].gdk, this.requirement.gtm[i].gdl);
					RequirementIcon techIcon = new RequirementIcon(this.host.gameObject);
					techIcon.goy(string.Format(Localization.Get(StringTable.Get2(1990715520)), tech.Name, this.requirement.gtm[i].gdl));
					techIcon.goz(Technology.fur(Player.Current.Technologies, this.requirement.gtm[i]));
					techIcon.kgu().spriteName = StringTable.Get2(1990715470);
					techIcon.kgu().width = 64;
					techIcon.kgu().height = 60;
					this.icons.Add(techIcon);
				}
			}
			// A resource row appears only for an amount above 0. Its flag is true when the city's
			// available stock is at least that amount; for example, 500 available against 500
			// required counts as met.
			if (this.requirement.gtl.eff > 0L)
			{
				RequirementIcon crystalIcon = new RequirementIcon(this.host.gameObject);
				crystalIcon.goy(this.requirement.gtl.eff.ToString(StringTable.Get2(1990700658)));
				crystalIcon.goz(Player.Current.MainCity.CrystalAvailable >= this.requirement.gtl.eff);
				crystalIcon.kgu().spriteName = StringTable.Get2(1990715486);
				crystalIcon.kgu().width = 88;
				crystalIcon.kgu().height = 84;
				this.icons.Add(crystalIcon);
			}
			if (this.requirement.gtl.efg > 0L)
			{
				RequirementIcon mithrilIcon = new RequirementIcon(this.host.gameObject);
				mithrilIcon.goy(this.requirement.gtl.efg.ToString(StringTable.Get2(1990700658)));
				mithrilIcon.goz(Player.Current.MainCity.MithrilAvailable >= this.requirement.gtl.efg);
				mithrilIcon.kgu().spriteName = StringTable.Get2(1990715495);
				mithrilIcon.kgu().width = 88;
				mithrilIcon.kgu().height = 84;
				this.icons.Add(mithrilIcon);
			}
			if (this.requirement.gtl.efk > 0L)
			{
				RequirementIcon goldIcon = new RequirementIcon(this.host.gameObject);
				goldIcon.goy(this.requirement.gtl.efk.ToString(StringTable.Get2(1990700658)));
				goldIcon.goz(Player.Current.MainCity.GoldAvailable >= this.requirement.gtl.efk);
				goldIcon.kgu().spriteName = StringTable.Get2(1990715392);
				goldIcon.kgu().width = 88;
				goldIcon.kgu().height = 84;
				this.icons.Add(goldIcon);
			}
			// Rows start at y −164 and step down by 128. Three icons land at −164, −292 and −420,
			// and the host becomes 128 × 4 = 512 high.
			for (int j = 0; j < this.icons.Count; j++)
			{
				this.icons[j].UIObject.transform.localPosition = new UnityEngine.Vector3(0f, (float)(-164 - j * 128), 0f);
			}
			this.host.height = 128 * (this.icons.Count + 1);
		}
	}

	private List<RequirementIcon> icons;

	private UIWidget host;

	private RequirementSpec requirement;
}
