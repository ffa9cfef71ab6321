/// <summary>
/// Binds code 505 and its endpoint to TrainTroopsRequest and MarchResult.
/// </summary>
public sealed class StatusRequest : RequestBase<TrainTroopsRequest, MarchResult> {

    public StatusRequest() : base(505, "event_trial_reward_obtain.php") {
    }
}
