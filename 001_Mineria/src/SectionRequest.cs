/*
 * Request that turns off error display when it is constructed.
 */
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class SectionRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
	public SectionRequest() : base(901, "Chat_Wall")
	{
		SetShowErrors(false);
	}
}
