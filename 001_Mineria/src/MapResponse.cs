/*
 * Network response body filled field by field from short serialized keys, with two accessors that
 * return the status code and timestamp unchanged.
 */
using System;
using fastJSON;
using Mineria.Network;
using SH.Model;
using UnityEngine;

public sealed class MapResponse : BaseResponse
{
	public int GetStatusCode()
	{
		return StatusCode;
	}

	public DateTime GetTimestamp()
	{
		return Timestamp;
	}

	/// <summary>
	/// Each SerializedName letter is the key read from the payload, so renaming a field keeps its
	/// data, but changing the letter breaks the mapping.
	/// </summary>
	[SerializedName("A")]
	public long ObjectId;

	[SerializedName("B")]
	public DateTime Timestamp;

	[SerializedName("C")]
	public string Title;

	[SerializedName("F")]
	public Mineria.Globalization.DBC.FBEventType Level;

	[SerializedName("G")]
	public GuildInfo Guild;

	[SerializedName("H")]
	public Guild Owner;

	[SerializedName("I")]
	public int StatusCode;

	[SerializedName("J")]
	public string Message;

	[SerializedName("K")]
	public DateTime[] StartTimes;

	[SerializedName("L")]
	public DateTime[] EndTimes;

	[SerializedName("M")]
	public MapCell Cell;

	[SerializedName("O")]
	public PlayerCity Army;

	[SerializedName("P")]
	public FortressInfo Fortress;

	[SerializedName("Q")]
	public MailItem Reward;

	[SerializedName("R")]
	public GiftData[] Units;

	[SerializedName("S")]
	public long Gold;

	[SerializedName("T")]
	public DateTime[] Deadlines;

	[SerializedName("U")]
	public MarketInfo Market;

	[SerializedName("V")]
	public MapCellResponse Scout;

	[SerializedName("W")]
	public GiftData[] Reinforcements;

	[SerializedName("X")]
	public string[] Tags;
}
