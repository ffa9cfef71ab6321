using fastJSON;
using SH.Model;
using UnityEngine;

/// <summary>
/// A battle or spy report: the two lords and their cells, the troops sent, lost and revived, the
/// stolen and insured resources, the bets and the stored replay's name.
/// </summary>
public sealed class ItemDisplayInfo
{
    [SerializedName("A")] public string RecordName;
    [SerializedName("B")] public LordInfo Attacker;
    [SerializedName("C")] public LordInfo Defender;
    [SerializedName("D")] public MapCell TargetCity;
    [SerializedName("E")] public MapCell evs;
    [SerializedName("F")] public LordInfo evv;
    [SerializedName("G")] public string ewg;
    [SerializedName("H")] public string ewp;
    [SerializedName("I")] public Troop[] ewe;
    [SerializedName("J")] public Troop[] ewf;
    [SerializedName("K")] public Troop[] ewn;
    [SerializedName("L")] public Troop[] ewo;
    [SerializedName("M")] public int[] ewj;
    [SerializedName("N")] public int[] ewk;
    [SerializedName("O")] public LootRecord[] ewl;
    [SerializedName("P")] public string ewr;
    [SerializedName("Q")] public bool IsRevivable;
    [SerializedName("R")] public long evy;
    [SerializedName("S")] public long evz;
    [SerializedName("T")] public long ewa;
    [SerializedName("U")] public long evu;
    [SerializedName("V")] public long ewq;
    [SerializedName("W")] public long ewb;
    [SerializedName("X")] public long CrystalInsurance;
    [SerializedName("Y")] public long MithrilInsurance;
    [SerializedName("Z")] public long GoldInsurance;
    [SerializedName("AA")] public bool AttackerWon;
    [SerializedName("AB")] public string SpyNetString;
    [SerializedName("AC")] public MapCell Cell;

    /// <summary>
    /// True when the player led the attack.
    /// </summary>
    public bool ewt(Player player)
    {
        return Attacker != null && Attacker.UserID == player.UserID;
    }

    public bool IsInvolved(Player player)
    {
        return ewt(player) || (Defender != null && Defender.UserID == player.UserID);
    }

    /// <summary>
    /// 0 for a battle the player only watches, 1 when his side won, 2 when it lost.
    /// </summary>
    [Transient]
    public int CurrentUserResult
    {
        get { return !IsInvolved(Player.Current) ? 0 : (ewt(Player.Current) == AttackerWon ? 1 : 2); }
    }

    [Transient]
    public string CurrentUserResultString { get { return GetNoticeText(CurrentUserResult); } }

    [Transient]
    public Color CurrentUserResultColor { get { return GetNoticeColor(CurrentUserResult); } }

    public static string GetNoticeText(int result)
    {
        return Localization.Get("BattleResult" + result);
    }

    public static Color GetNoticeColor(int result)
    {
        return result == 1 ? DialogRoot.AllyColor() : (result == 2 ? DialogRoot.EnemyColor() : Color.white);
    }
}
