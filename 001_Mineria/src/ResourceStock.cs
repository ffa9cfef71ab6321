/*
 * Resource amounts held on an observable entity. Crystal, Mithril, Gold and Honor are set through
 * _SetProperty with their property names, while ResourceLoad and GoldLoad are plain fields. The
 * serialized properties carry one-letter SerializedName attributes, and the notifying backing
 * fields are marked Transient.
 */
using System.ComponentModel;

using fastJSON;
using Mineria.Data;

public sealed class ResourceStock : ObservableEntity, INotifyPropertyChanged, IResourceState
{
	[Transient]
	private long crystal = 0;

	[Transient]
	private long mithril = 0;

	[Transient]
	private long gold = 0;

	[Transient]
	private float honor = 0;

	private long resourceLoad = 0;

	private long goldLoad = 0;

	public ResourceStock() { }

	[SerializedName("A")]
	public long ResourceLoad
	{
		get
		{
			return this.resourceLoad;
		}
		set
		{
			this.resourceLoad = value;
		}
	}

	[SerializedName("B")]
	public long Crystal
	{
		get
		{
			return this.crystal;
		}
		set
		{
			this._SetProperty("Crystal", ref this.crystal, value);
		}
	}

	[SerializedName("C")]
	public long Mithril
	{
		get
		{
			return this.mithril;
		}
		set
		{
			this._SetProperty("Mithril", ref this.mithril, value);
		}
	}

	[SerializedName("D")]
	public long Gold
	{
		get
		{
			return this.gold;
		}
		set
		{
			this._SetProperty("Gold", ref this.gold, value);
		}
	}

	[SerializedName("E")]
	public long GoldLoad
	{
		get
		{
			return this.goldLoad;
		}
		set
		{
			this.goldLoad = value;
		}
	}

	/// <summary>
	/// Honor itself is marked Transient and has no serialized name, unlike the other notifying
	/// properties.
	/// </summary>
	[Transient]
	public float Honor
	{
		get
		{
			return this.honor;
		}
		set
		{
			this._SetProperty("Honor", ref this.honor, value);
		}
	}
}
