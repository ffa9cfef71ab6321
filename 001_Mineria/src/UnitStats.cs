/*
 * Holds a unit's combat stats as serialized one-letter fields. Raw values are scaled by 1000 and
 * read back through divided Fix64 or long properties. Building bonuses are kept as a
 * key-to-multiplier dictionary, serialized as pairs through VSBuilding_Raw. GetDamageAgainst
 * scales attack by a per-target multiplier. The string properties map kind numbers to localized
 * labels.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Mineria.Data;

public sealed class UnitStats : CloneableObject {
    [SerializedName("A")] public long HealthRaw;
    [SerializedName("B")] public long AttackRaw;
    [SerializedName("C")] public int AttackInterval;
    [SerializedName("D")] public int Range;
    [SerializedName("E")] public int AttackKind;
    [SerializedName("F")] public int TargetKind;
    [SerializedName("G")] public int PreferenceKind;
    [SerializedName("H")] public int UnitLevel;
    [SerializedName("I")] public int SlotCount;
    [SerializedName("J")] public int Mode;
    [SerializedName("K")] public int SortOrder;
    /// <summary>
    /// Per-mille multipliers indexed by base unit type; GetDamageAgainst uses them for non-base
    /// target types.
    /// </summary>
    [SerializedName("L")] public long[] VariantBonuses;
    [SerializedName("M")] public long DefenseRaw;
    [SerializedName("O")] public int SpriteWidth;
    [Transient] public int Width { get { return SpriteWidth; } }
    [Transient] public int gvm { get { return SpriteWidth; } }
    [Transient] public int SizeInMapUnit { get { return SlotCount; } }
    [Transient] public int gvh { get { return Range; } }
    [Transient] public int PreferenceType { get { return PreferenceKind; } }
    /// <summary>
    /// This is the serialized form of buildingBonuses as [key, value] pairs, for example {5:1500} ↔
    /// [[5,1500]]. The setter replaces the whole dictionary, and a repeated key throws from
    /// Dictionary.Add.
    /// </summary>
    [SerializedName("N")] public long[][] VSBuilding_Raw {
      get {
         List<long[]> price = new List<long[]>();
         if(buildingBonuses != null) {
            foreach(KeyValuePair<long, long> kvp in buildingBonuses) {
               price.Add(new long[]{kvp.Key, kvp.Value});
            }
         }
         return price.ToArray();
      }
      set {
         buildingBonuses = new Dictionary<long, long>();
         for(int i = 0; i < value.Length; i++) {
            buildingBonuses.Add(value[i][0], value[i][1]);
         }
      }
    }
    /// <summary>
    /// This stays null until VSBuilding_Raw is set; until then the getter returns an empty array.
    /// </summary>
    [Transient] private Dictionary<long, long> buildingBonuses = null;


    /// <summary>
    /// Integer division drops the fraction: HealthRaw 12345 gives 12, while UnitHealth keeps
    /// 12.345.
    /// </summary>
    [Transient] public long Health { get { return HealthRaw / 1000; }}
    [Transient] public Fix64 UnitHealth { get { return (Fix64)this.HealthRaw / ((Fix64)1000);}}
    [Transient] public Fix64 AttackPower { get { return (Fix64)this.AttackRaw / ((Fix64)1000);}}
    [Transient]
    public float DPS {
        get {
            // For example, AttackRaw 5000 and AttackInterval 2000 give 5000*1000/2000/1000 = 2.5.
            // An interval of 0 gives infinity under float division.
            return ((float)AttackRaw)*1000 / AttackInterval/ 1000f;
        }
    }

   [Transient] public Fix64 Defense { get { return (Fix64)this.DefenseRaw / ((Fix64)1000);}}

    [Transient] public bool IsTrap { get { return AttackKind == 3; } }
    [Transient] public bool IsArmyStation { get { return AttackKind == 4; } }

    [Transient] public bool IsRangeUnit { get { return Range > 0; } }

    /// <summary>
    /// Indexes 0 and 1 require Mode to equal the index, index 2 accepts any Mode, and any other
    /// index returns false.
    /// </summary>
    public bool SupportsMode(int index) {
      var flag = false;
      switch(index) {
         case 0:
          flag = (Mode == 0);
          break;
         case 1:
          flag = (Mode == 1);
          break;
         case 2:
          flag = true;
          break;
      }
      return flag;
    }

    /// <summary>
    /// Base types use the buildingBonuses entry for that key, if there is one. Other types are
    /// mapped to a base type and use VariantBonuses at that index when it is in range. Bonuses are
    /// per mille, and the result is divided by 1000. For example, AttackRaw 20000 with bonus 1500
    /// gives 30000, which becomes 30.
    /// </summary>
    public Fix64 GetDamageAgainst(int type) {
      Fix64 M = (Fix64)this.AttackRaw;
      if(BattleCommandParser.IsBaseUnitType(type)) {
        if(buildingBonuses != null && buildingBonuses.ContainsKey(type)) {
          M = (M * ((Fix64)buildingBonuses[type])) / ((Fix64)1000);
        }
      } else {
        if(VariantBonuses != null) {
          type = BattleCommandParser.ToBaseUnitType(type);
          if(0 <= type && type < VariantBonuses.Length) {
            M = (M * ((Fix64)VariantBonuses[type])) / ((Fix64)1000);
          }
        }
      }
      return M / ((Fix64)1000);
    }

    [Transient]
    public string AttackType_String {
      get {
        string text = string.Empty;
        // Kind 0 has its own label and kinds 1–3 share one; any other value, including 4, gives an
        // empty string.
        switch(this.AttackKind) {
          case 0:
            text = Localization.Get(StringTable.Get2(1990687202));
            break;
          case 1:
          case 2:
          case 3:
            text = Localization.Get(StringTable.Get2(1990687116));
            break;
        }
        return text;
      }
    }

    [Transient]
    public string AttackTarget_String {
      get {
        string text = string.Empty;
        // Kinds 0–2 each have a label; any other value gives an empty string.
        switch(this.TargetKind) {
          case 0:
            text = Localization.Get(StringTable.Get2(1990687125));
            break;
          case 1:
            text = Localization.Get(StringTable.Get2(1990687152));
            break;
          case 2:
            text = Localization.Get(StringTable.Get2(1990687064));
            break;
        }
        return text;
      }
    }

    [Transient]
    public string AttackPreference_String {
      get {
        string text = string.Empty;
        // Only kinds 1 and 2 have labels; 0 and any other value give an empty string.
        switch(this.PreferenceKind) {
          case 1:
            text = Localization.Get(StringTable.Get2(1990687099));
            break;
          case 2:
            text = Localization.Get(StringTable.Get2(1990687007));
            break;
        }
        return text;
      }
    }
}
