/*
 * Binds a guild list entry to an existing UI object: the constructor hides four child objects,
 * adds a badge icon child, wraps it in a DualLayerPrefabView and hooks a click listener.
 * SetGuildInfo stores the guild and, when it is not null, redraws the badge and name. A click on
 * an entry with data sends a join request with that guild's id, and its reply runs on the main
 * thread through a GuildJoinState.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed partial class GuildEntryView : DisposableObject {
	private DualLayerPrefabView Icon;
	private UILabel Name;
	private GuildInfo data;
	public GuildEntryView(GameObject UIObject) {
		var display = UIObject.GetChild(StringTable.Get2(1990707480)); 
		display.GetChild(StringTable.Get2(1990707474)).SetActive(false);
		display.GetChild(StringTable.Get2(1990707501)).SetActive(false);
		display.GetChild(StringTable.Get2(1990711379)).SetActive(false);

		UIObject.GetChild(StringTable.Get2(1990702876)).SetActive(false);
		var icon = ReferenceUtil.AddChildComponent(StringTable.Get2(1990707512), UIObject.GetChild( StringTable.Get2(1990713186) ));
		// Shifts the icon 8 units down and scales it to 90 percent on each axis.
		icon.transform.localPosition = new Vector3(0, -8, 0);
		icon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		Icon = new DualLayerPrefabView(icon);
		Name = display.GetChild<UILabel>(StringTable.Get2(1990711633));
		UIObject.GetEventListener(StringTable.Get2(1990713186)).onClick = this.OnClickGuild;
	}

	public GuildInfo GetGuildInfo() {
		return data;
	}

	public void SetGuildInfo(GuildInfo value) {
		data = value;
		// A null value clears the stored guild but leaves the previous badge and name on screen.
		if (data != null) {
			Icon.SetStyle(BadgeStyle.Unpack(data.CoA));
			Name.text = data.GuildName;
		}
	}

	protected override void _DisposeInternal() {
	}

	private void OnClickGuild(GameObject go) {
		if( data != null )
		{
		var state = new GuildJoinState();
		state.owner = this;
		state.session = DataCache.Create();
		var request = new CommandRequest905();

		var info = new GuildJoinRequest();
		info.GuildId = data.GuildID;
		request.Send(info).SetMainThreadHandler(state.OnResponse);
		}
	}

	private sealed partial class GuildJoinState {
		internal DataCache session;
		internal GuildEntryView owner;
	}
}
