using System.ComponentModel;
using Mineria.GUI;
using Mineria.Network;
using GameHost.GUI.Dialog;
using UnityEngine;

/// <summary>
/// The guild's info page: name and code, leader, member count and description, kept up to date,
/// and the button that joins it.
/// </summary>
public sealed class ApplicationsControl : UIControl
{
	private Guild _guild;

	public ApplicationsControl(GameObject parent, UIDialog dialog) : base("GuildInfoPanel", parent)
	{
		_guild = (dialog as GuildDialog).Data;
		_guild.PropertyChanged += OnGuildChanged;
		// A lord without a guild may join the one shown: an open guild at once (the dialog below,
		// rebuilt for the new guild, then shows), another by request.
		GameObject join = UIObject.GetChild("Join");
		join.SetActive(Player.Current.GuildInfo == null);
		join.GetEventListener().onClick = delegate {
			if (_guild.JoinType == 0)
				Guild.JoinOpenGuild(_guild, dialog.CloseDialog);
			else
				Guild.RequestJoin(_guild);
		};
		Refresh();
	}

	protected override void _DisposeInternal()
	{
		_guild.PropertyChanged -= OnGuildChanged;
		base._DisposeInternal();
	}

	private void OnGuildChanged(object sender, PropertyChangedEventArgs e)
	{
		Refresh();
	}

	private void Refresh()
	{
		UIObject.GetChild<UILabel>("Name").text = string.Format("{0} [{1}]", _guild.Name, _guild.ShortCode);
		UIObject.GetChild<UILabel>("Leader").text = _guild.Leader;
		UIObject.GetChild<UILabel>("Members").text = string.Format("{0}/{1}", _guild.MemberCount, GameConfig.Current.MaximumGuildMembers);
		UIObject.GetChild<UILabel>("Description").text = _guild.Description;
	}
}

/// <summary>
/// The guild's members, one row each with name and rank; a tap opens the member's menu. The rows
/// follow the member list, which is fetched again (905) when the guild's push marks it changed.
/// </summary>
public sealed class RankControl : UIControl
{
	private GuildDialog _dialog;
	private UIGrid _grid;
	private System.Collections.Generic.List<GameObject> _rows = new System.Collections.Generic.List<GameObject>();

	public RankControl(GameObject parent, UIDialog dialog) : base("GuildMembersPanel", parent)
	{
		_dialog = dialog as GuildDialog;
		_grid = UIObject.GetChild<UIGrid>("Grid");
		_dialog.Data.PropertyChanged += OnGuildChanged;
		_dialog.Data.members.CollectionChanged += OnMembersChanged;
		OnMembersChanged(null, null);
	}

	protected override void _DisposeInternal()
	{
		_dialog.Data.PropertyChanged -= OnGuildChanged;
		_dialog.Data.members.CollectionChanged -= OnMembersChanged;
		base._DisposeInternal();
	}

	private void OnGuildChanged(object sender, PropertyChangedEventArgs e)
	{
		if (new Mineria.Data.PropertyNameCollection(e).Contains(StringTable.Get2(1990708243)))
		{
			GuildJoinRequest query = new GuildJoinRequest();
			query.GuildId = _dialog.Data.Id;
			new CommandRequest905().Send(query).SetMainThreadHandler(OnGuild);
		}
	}

	private void OnGuild(GuildResponse response, Message message)
	{
		if (!_isDisposed && BaseResponse.SUCCESS(response))
			_dialog.Data.Assign(response.GuildData);
	}

	private void OnMembersChanged(object sender, System.EventArgs e)
	{
		foreach (GameObject old in _rows)
			ReferenceUtil.DestroySafely(old);
		_rows.Clear();
		for (int i = 0; i < _dialog.Data.members.Count; i++)
		{
			GuildMember member = _dialog.Data.members[i];
			GameObject row = ReferenceUtil.AddChildComponent("GuildMemberRow", _grid.gameObject);
			row.GetChild<UILabel>("Name").text = member.Name;
			row.GetChild<UILabel>("Rank").text = Guild.GetRankName(member.GuildRank);
			row.GetEventListener().onClick = delegate(GameObject go) {
				Vector3 point = UICamera.current.camera.WorldToScreenPoint(go.transform.position) / StorageHelper.GetUiScale();
				GuildMemberDialog2.Show(new Rect(point.x, point.y, 0f, 0f), member, _dialog);
			};
			_rows.Add(row);
		}
		_grid.Reposition();
	}
}

/// <summary>
/// The guild's gifts, listed by GiftListControl.
/// </summary>
public sealed class GiftControl : UIControl
{
	private GiftListControl _list;

	public GiftControl(GameObject parent) : base("GuildGiftPanel", parent)
	{
		_list = new GiftListControl(UIObject, UIObject.GetChild<UIScrollView>("ScrollView"));
	}

	protected override void _DisposeInternal()
	{
		ReferenceUtil.DestroyAndClear(ref _list);
		base._DisposeInternal();
	}
}

/// <summary>
/// The guild's donation page: fund, gift level and the score toward the next level.
/// </summary>
public sealed class MembersControl : UIControl
{
	public MembersControl(GameObject parent, UIDialog dialog) : base("GuildDonationPanel", parent)
	{
		Guild guild = (dialog as GuildDialog).Data;
		UIObject.GetChild<UILabel>("Fund").text = guild.Fund.ToString("N0");
		UIObject.GetChild<UILabel>("Level").text = guild.GiftLevel.ToString();
		UIObject.GetChild<UILabel>("Score").text = string.Format("{0:N0}/{1:N0}", guild.GiftScore, guild.NextLevelGiftScore);
	}
}

/// <summary>
/// Guilds for a lord without one: those that invited him, or those listed as recruiting. A tap
/// opens the guild's profile.
/// </summary>
public sealed class ContributionControl : UIControl
{
	public enum ContributionMode
	{
		Invites,
		Listings
	}

	private GuildDialog _dialog;
	private Mineria.Data.ObservableList<Guild> _guilds = new Mineria.Data.ObservableList<Guild>();

	public ContributionControl(GameObject parent, UIDialog dialog, ContributionMode mode) : base("GuildInvitesPanel", parent)
	{
		_dialog = dialog as GuildDialog;
		VirtualizedListView list = UIObject.GetChild<VirtualizedListView>("List");
		list.Factory = new GuildListItemFactory(OnGuildSelected);
		list.Data = _guilds;
		GuildJoinRequest request = new GuildJoinRequest();
		request.PlayerId = Player.Current.UserID;
		RequestBase<GuildJoinRequest, GuildResponse> sender = mode == ContributionMode.Invites ? (RequestBase<GuildJoinRequest, GuildResponse>)new GuildMemberRequest() : new Registry915();
		sender.Send(request).SetMainThreadHandler(OnGuilds);
	}

	private void OnGuilds(GuildResponse response, Message message)
	{
		if (!_isDisposed && BaseResponse.SUCCESS(response) && response.Guilds != null)
		{
			_guilds.Clear();
			_guilds.AddRange(response.Guilds);
		}
	}

	private void OnGuildSelected(GuildListItem item)
	{
		_dialog.ShowGuildPublicProfile(item.Data as Guild);
	}
}
