/*
 * Holds one serialized unit definition with short field names. Name localizes NameKey on every
 * read, and Find looks up a definition by id through xf.Current.eyn.
 */
using fastJSON;

public sealed class UnitData {
    [SerializedName("A")] public int Id;
    [SerializedName("B")] public string NameKey;
    [SerializedName("C")] public string DescriptionKey;
    [SerializedName("E")] public int Weight;
    [SerializedName("F")] public int Capacity;
    [SerializedName("G")] public int Tier;

    [Transient] public string Name { get { return Localization.Get(NameKey); } }

    public static UnitData Find(int id) {
      return xf.Current.eyn(id);
    }
}
