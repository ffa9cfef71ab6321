/// <summary>
/// Request type 518, sending a TrainTroopsRequest and expecting a MarchResult, named by a
/// string-table entry.
/// </summary>
public sealed class Request518 : RequestBase<TrainTroopsRequest, MarchResult>
{
    public Request518()
        : base(518, StringTable.Get2(1990683273))
    {
    }
}
