/// <summary>
/// Building records by kind and level, and the number of levels of a kind.
/// </summary>
public interface IRecordQuery {
    RecordRange GetRecord(long id, long level);

    int GetTier(long id);
}
