/// <summary>
/// Which worker a construction record's queue uses: the main city's builders or the academy's
/// sages.
/// </summary>
public enum ConstructionCategory
{
    None = 0,
    MainCity = 1,
    Academy = 2,
}
