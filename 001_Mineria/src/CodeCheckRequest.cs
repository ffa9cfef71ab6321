/*
 * Declares a request pairing a PlayerRequest payload with an AccountResponse, with error display
 * turned off.
 */
using Mineria.Network;
using UnityEngine;

public sealed class CodeCheckRequest : RequestBase<PlayerRequest, AccountResponse> {
	public CodeCheckRequest() : base(138, StringTable.Get2(1990680727)) {
		SetShowErrors(false);
	}
}
