/*
 * Player request payload serialized by fastJSON under single-letter keys, with plain accessor
 * methods over its fields.
 */
using System;
using Mineria.Network;
using SH.Model;

public class PlayerRequest : BaseRequest
{
	[fastJSON.SerializedName("A")]
	public string Identifier;

	[fastJSON.SerializedName("B")]
	public string Nickname;

	/// <summary>
	/// Signature2 is exposed through GetSignature and SetSignature.
	/// </summary>
	[fastJSON.SerializedName("C")]
	public string Signature2;

	[fastJSON.SerializedName("D")]
	public string Platform;

	[fastJSON.SerializedName("F")]
	public string DeviceId;

	[fastJSON.SerializedName("G")]
	public string Locale;

	[fastJSON.SerializedName("H")]
	public string Version;

	[fastJSON.SerializedName("I")]
	public string Region;

	/// <summary>
	/// Level is read and written by both GetLevel/SetLevel and ReadLevel/WriteLevel.
	/// </summary>
	[fastJSON.SerializedName("J")]
	public int Level;

	/// <summary>
	/// Tier backs every rank accessor: GetRank, SetRank, ReadRank and WriteRank.
	/// </summary>
	[fastJSON.SerializedName("K")]
	public int Tier;

	[fastJSON.SerializedName("L")]
	public DateTime Timestamp;

	/// <summary>
	/// Payload carries a DeviceInfo object under key M.
	/// </summary>
	[fastJSON.SerializedName("M")]
	public DeviceInfo Payload;

	public PlayerRequest()
	{
	}

	public int GetLevel()
	{
		return Level;
	}

	public void SetLevel(int level)
	{
		Level = level;
	}

	public int GetRank()
	{
		return Tier;
	}

	public void SetRank(int rank)
	{
		Tier = rank;
	}

	public string GetNickname()
	{
		return Nickname;
	}

	public void SetNickname(string nickname)
	{
		Nickname = nickname;
	}

	public int ReadLevel()
	{
		return Level;
	}

	public void WriteLevel(int level)
	{
		Level = level;
	}

	public string GetSignature()
	{
		return Signature2;
	}

	public void SetSignature(string signature)
	{
		Signature2 = signature;
	}

	public int ReadRank()
	{
		return Tier;
	}

	public void WriteRank(int rank)
	{
		Tier = rank;
	}
}
