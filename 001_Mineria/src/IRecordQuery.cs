/// <summary>
/// The range query takes two long bounds. The single query takes one id and returns an int.
/// </summary>
public interface IRecordQuery {
    RecordRange Query(long from, long to);

    int Query(long id);
}
