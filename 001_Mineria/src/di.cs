using Mineria.Network;
using fastJSON;

/// <summary>
/// The connection and client-config request: platform, device and language, and the cached
/// version of each data table (null when the cache is not to be trusted).
/// </summary>
public sealed class di : BaseRequest
{
    [SerializedName("A")] public int bnf;
    [SerializedName("B")] public string boc;
    [SerializedName("C")] public string bod;
    [SerializedName("D")] public string bng;
    [SerializedName("E")] public string bnh;
    [SerializedName("F")] public string bni;
    [SerializedName("G")] public string bnj;
    [SerializedName("H")] public string bnk;
    [SerializedName("I")] public string bnt;
    [SerializedName("J")] public string bns;
    [SerializedName("K")] public string bnl;
    [SerializedName("L")] public string bnm;
    [SerializedName("M")] public string bnn;
    [SerializedName("N")] public string bno;
    [SerializedName("O")] public string bnp;
    [SerializedName("P")] public string bnq;
    [SerializedName("Q")] public string bnr;
    [SerializedName("R")] public string bnu;
    [SerializedName("S")] public string bnv;
    [SerializedName("T")] public string bnw;
    [SerializedName("U")] public string bnx;
    [SerializedName("V")] public string bny;
    [SerializedName("W")] public string bnz;
    [SerializedName("X")] public string boa;
    [SerializedName("Y")] public string bob;
}
