using Mineria.Network;
using fastJSON;

/// <summary>
/// The connection and client-config reply: server addresses and client version, the default
/// continent and faction, and each data table the client's cached version is older than.
/// </summary>
public sealed class kg : BaseResponse
{
    [SerializedName("A")] public ju cpq;
    [SerializedName("B")] public agu cqb;
    [SerializedName("C")] public string cqj;
    [SerializedName("D")] public int cqk;
    [SerializedName("E")] public string cpr;
    [SerializedName("F")] public ContinentRegistry cpt;
    [SerializedName("G")] public MaintenanceLookup cpu;
    [SerializedName("H")] public BuildingDatabase cps;
    [SerializedName("I")] public TileTable cpv;
    [SerializedName("J")] public GameCatalog cpw;
    [SerializedName("K")] public aay cpx;
    [SerializedName("L")] public xf cpy;
    [SerializedName("M")] public ItemDatabase cpz;
    [SerializedName("N")] public ResourceCatalog cqa;
    [SerializedName("O")] public tp cqc;
    [SerializedName("P")] public RequirementRegistry cqd;
    [SerializedName("Q")] public ra cqe;
    [SerializedName("R")] public dr cqg;
    [SerializedName("S")] public GameConfig cqh;
    [SerializedName("T")] public dq cqi;
    [SerializedName("U")] public GameData cql;
    [SerializedName("V")] public ReferralState cqm;
}
