/*
 * A serialized record of fields stored under short names (ID and A to Q). Save writes it to
 * temporary storage under "DATA_" plus its Id, and Load reads it back by that key.
 */
using System;
using fastJSON;

using SH.Model;
using Mineria.Utils;

public sealed class StoredRecord
{
    [SerializedName("ID")]
    public string Id;

    [SerializedName("A")]
    public DateTime Timestamp;

    [SerializedName("B")]
    public ItemPackageData Owner;

    [SerializedName("C")]
    public ChannelResponseType Kind;

    [SerializedName("D")]
    public int Level;

    [SerializedName("E")]
    public int Rank;

    [SerializedName("F")]
    public ResourceStock Status;

    [SerializedName("G")]
    public GameCatalog primaryGrade;

    [SerializedName("H")]
    public BuildingDatabase primaryTier;

    [SerializedName("I")]
    public GameCatalog secondaryGrade;

    [SerializedName("J")]
    public BuildingDatabase secondaryTier;

    [SerializedName("K")]
    public int[] scores;

    [SerializedName("L")]
    public int[] costs;

    [SerializedName("M")]
    public int slot;

    [SerializedName("O")]
    public int stars;

    [SerializedName("P")]
    public int tier;

    [SerializedName("Q")]
    public float ratio;

    public void Save()
    {
        StorageHelper.SaveToTemporary<StoredRecord>(this, "DATA_" + this.Id);
    }

    /// <summary>
    /// Uses the same prefix as Save, so a record saved with Id "x" is read back by Load("x").
    /// </summary>
    public static StoredRecord Load(string id)
    {
        return StorageHelper.ReadFromTemporary<StoredRecord>("DATA_" + id);
    }
}
