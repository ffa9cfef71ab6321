/*
 * Declares a request pairing a ClaimRewardPayload with a ClaimRewardResponse, built with the
 * number 134.
 */
using Mineria.Network;

public sealed class NameQueryRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse> {
	public NameQueryRequest() : base(134, StringTable.Get2(1990682765)) {
	}
}
