/*
 * Request type 702 whose MapResponse is applied to Player.Current. Two shared static handlers are
 * registered on every instance. The main-thread handler copies each non-null part of the response
 * into the player's state (reports, mail, buffs, troops, guild membership, gifts, gems, market
 * data, map cell) and shows messages. The success handler signs the response's Title and sends the
 * signature back. A response that is null or carries an Error changes nothing in either handler,
 * and response.Level is checked twice: once for the cell message text and once for guild, build
 * and research events.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using GameHost.GUI.Dialog;
using SH.Model;
using UnityEngine;

using Mineria.Globalization;

public sealed class GameStateResponseHandler : RequestBase<ChatHistoryRequest, MapResponse>
{
    // response
    private static ResponseHandler _mainThreadHandler = null;
    private static ResponseHandler _successHandler = null;
    public GameStateResponseHandler() : base (702, StringTable.Get2(1990681771)) {
        // Error display is turned off for this request.
        SetShowErrors(false);
        // Each delegate is created on first construction and reused by every later instance.
        if (_mainThreadHandler == null) {
            _mainThreadHandler = _HandleResponse;
        }
        SetMainThreadHandler(_mainThreadHandler);
        if (_successHandler == null) {
            _successHandler = _SignResponse;
        }
        SetSuccessHandler(_successHandler);
    }
    private static void _HandleResponse(MapResponse response, Message requestMessage) {
        if (response != null && response.Error == null) {
            if (response.Fortress != null) {
                // A fortress event of type 2 also sends a SessionRequest2 with an empty
                // BaseRequest before the report is stored.
                if (response.Fortress.eventType == 2) {
                    SessionRequest2 sessionRequest = new SessionRequest2();
                    sessionRequest.Send(new BaseRequest());
                }
                Player.Current.Report.AddReport(response.Fortress);
            }
            if (response.Reward != null) {
                Player.Current.Mail.AddMail(response.Reward);
            }
            // Each of the three buff arrays is replaced only when present, so a response carrying
            // one leaves the other two as they were.
            if (response.StartTimes != null) {
                Player.Current.Buffs = response.StartTimes;
            }
            if (response.Deadlines != null) {
                Player.Current.BuffStartTime = response.Deadlines;
            }
            if (response.EndTimes != null) {
                Player.Current.BuffCooldown = response.EndTimes;
            }
            if (response.Cell != null) {
                // The location's name with region is the default; for a player cell with an army
                // in the report at the same continent and coordinates, the army name is put into a
                // localized format instead.
                string playerName = response.Cell.NameWithRegion;
                if (response.Cell.Type == Position.PositionType.PLAYER) {
                    Army army = Player.Current.Report.FindArmy(response.Cell.Continent.Id,
                        response.Cell.X, response.Cell.Y, true);
                    if (army != null) {
                        playerName = string.Format(Localization.Get(StringTable.Get2(1990660867)), army.Name);
                    }
                }
                MessageBox message = null;
                // Every branch assigns a box; the guild-upgraded case uses an alert, the rest
                // notifications. The default format takes the name first, while the three named
                // cases take the message first.
                switch (response.Level) {
                    default:
                        message = MessageBox.Notify(string.Format(Localization.Get(StringTable.Get2(1990681685)),
                             playerName, response.Message));
                        break;
                    case DBC.FBEventType.FBET_GUILD_UPGRADED:
                        message = MessageBox.Alert(string.Format(Localization.Get(StringTable.Get2(1990673507)),
                             response.Message, playerName));
                        break;
                    case DBC.FBEventType.FBET_GUILD_DOWNGRADED:
                        message = MessageBox.Notify(string.Format(Localization.Get(StringTable.Get2(1990673591)),
                             response.Message, playerName));
                        break;
                    case DBC.FBEventType.FBET_KINGDOM_CHANGED:
                        message = MessageBox.Notify(string.Format(Localization.Get(StringTable.Get2(1990681780)),
                             response.Message, playerName));
                        break;
                }
                if (message != null)
                {
                    // Continent and position are copied into locals so the action keeps this
                    // cell's values; the action opens the map dialog and moves it to the cell with
                    // a home arrow.
                    Continent continent = response.Cell.Continent;
                    Vector2 position = new Vector2(response.Cell.X, response.Cell.Y);
                    message.AddAction(() => {
                        MapDialog mapDialog = UIDialog.OpenDialogOfType<MapDialog>();
                        mapDialog.GoTo(continent, position, MapArrowType.HOME);
                    });
                }
            }

            // Healthy and wounded troops are replaced together, keeping the two arrays from one
            // snapshot; the stores take the snapshot's resources.
            if (response.Army != null) {
                Player.Current.MainCity.TroopsArray = response.Army.TroopsArray;
                Player.Current.MainCity.WoundedTroopsArray = response.Army.WoundedTroopsArray;
                Player.Current.MainCity.Crystal = response.Army.Crystal;
                Player.Current.MainCity.Mithril = response.Army.Mithril;
                Player.Current.MainCity.Gold = response.Army.Gold;
            }

            // Second dispatch on the same Level; levels not listed here, such as the three cell
            // cases above, change nothing in this switch.
            switch (response.Level) {
                case DBC.FBEventType.FBET_TEAM_INVITATION: {
                    // The invite count comes from the status code; the invitation text is shown
                    // only to a player with no guild info, and only when the response names a
                    // guild.
                    Player.Current.InviteCount = response.StatusCode;
                    Player.Current.NotifyInviteCountUpdated();
                    if (Player.Current.GuildInfo == null && response.Guild != null) {
                        MessageBox.Info(string.Format(
                             Localization.Get(StringTable.Get2(1990681609)),
                             response.Guild.GuildName,
                             response.Guild.GuildShortCode));
                    }
                    break;
                }
                case DBC.FBEventType.FBET_TEAM_CANCEL: {
                    Player.Current.NotifyInviteCanceled();
                    break;
                }
                case DBC.FBEventType.FBET_TEAM_ACCEPT: {
                    if (response.Owner != null) {
                        // Joining needs Owner; the owner becomes the current guild and is
                        // subscribed before the guild info and invite count are set.
                        Player.Current.CurrentGuild = response.Owner;
                        Player.Current.CurrentGuild.SetSubscription(true);
                        Player.Current.GuildInfo = response.Guild;
                        Player.Current.InviteCount = response.StatusCode;
                        MessageBox.Info(string.Format(
                             Localization.Get(StringTable.Get2(1990681644)),
                             response.Owner.Name, response.Owner.ShortCode));
                    }
                    break;
                }
                case DBC.FBEventType.FBET_TEAM_LEVEL_DOWN: {
                    if (response.Guild != null) {
                        // The old guild is unsubscribed before both guild fields are cleared and
                        // any open GuildDialog is closed.
                        if (Player.Current.CurrentGuild != null) {
                            Player.Current.CurrentGuild.SetSubscription(false);
                        }
                        Player.Current.CurrentGuild = null;
                        Player.Current.GuildInfo = null;
                        UIDialog.CloseDialogOfType(typeof(GuildDialog));
                        MessageBox.Info(string.Format(
                             Localization.Get(StringTable.Get2(1990682572)),
                             response.Guild.GuildName,
                             response.Guild.GuildShortCode,
                             response.Message));
                    }
                    break;
                }
                case DBC.FBEventType.FBET_TEAM_LEVEL_UP: {
                    if (response.Guild != null) {
                        // Promotion is judged against the previous rank: old 2 and new 3 picks the
                        // promote text, and new 1 picks the other one; with no previous info it
                        // counts as a promotion. The info is replaced before the rank name is
                        // read, so the new rank is shown.
                        bool promote = true;
                        if (Player.Current.GuildInfo != null) {
                            promote = response.Guild.GuildRank > Player.Current.GuildInfo.GuildRank;
                        }
                        Player.Current.GuildInfo = response.Guild;
                        MessageBox.Info(string.Format(
                            Localization.Get(promote ? StringTable.Get2(1990682594) : StringTable.Get2(1990682500)),
                             Guild.GetRankName(Player.Current.GuildInfo.GuildRank), response.Message));
                    }
                    break;
                }
                case DBC.FBEventType.FBET_BALANCE_INCOME_CHANGED: {
                    Player.Current.Title = response.Message;
                    break;
                }
                case DBC.FBEventType.FBET_BUILD_UP: {
                    // Unknown object ids are ignored. The shown level is the next one, e.g. a
                    // level 4 building reports 5.
                    Building building = Player.Current.MainCity.GetBuilding(response.ObjectId);
                    if (building != null) {
                        building.UpgradeReady = response.Timestamp;
                        MessageBox.Info(TimeFormatter.FormatLocalized(StringTable.Get2(1990682533),
                            new object[] { response.Message, building.Info.Name, building.Level + 1L }));
                    }
                    break;
                }
                case DBC.FBEventType.FBET_RESEARCH_UP: {
                    Technology technology = Player.Current.TechnologyInResearch;
                    // Only the technology now in research is updated, and only when its
                    // ContributionId equals the status code.
                    if (technology != null && technology.ContributionId == response.GetStatusCode()) {
                        technology.UpgradeReady = response.Timestamp;
                        MessageBox.Info(TimeFormatter.FormatLocalized(StringTable.Get2(1990682438),
                            new object[] { response.Message, technology.Info.Name, technology.Level + 1 }));
                    }
                    break;
                }
                case DBC.FBEventType.FBET_TEAM_BALANCE_BAN: {
                    Player.Current.ChatBan = response.GetTimestamp();
                    break;
                }
            }
            // A non-empty Message is shown before the friend gift is replaced.
            if (response.Units != null) {
                if (!string.IsNullOrEmpty(response.Message)) {
                    MessageBox.Info(TimeFormatter.FormatLocalized(StringTable.Get2(1990682471), new object[] { response.Message }));
                }
                Player.Current.Gifts.FriendGift = response.Units;
                Player.Current.NotifyFriendGiftUpdated();
            }
            if (response.Reinforcements != null) {
                MessageBox.Info(Localization.Get(StringTable.Get2(1990682375)));
                Player.Current.Gifts.ReferralRewards = response.Reinforcements;
                Player.Current.NotifyFriendGiftUpdated();
            }
            if (response.Tags != null) {
                Player.Current.ReferredUsers = response.Tags;
            }

            // Gold is added to Gem as given, so a negative value lowers it; zero posts nothing.
            if (response.Gold != 0) {
                ChatService.PostNotice(TimeFormatter.FormatLocalized(StringTable.Get2(1990682405), new object[] { response.Gold }), StringTable.Get2(1990656770));
                Player.Current.Gem += response.Gold;
            }

            // Market data is passed on only when its byte array is present.
            if (response.Market != null && response.Market.FBarrayBytes != null)
            {
                Player.Current.Report.AddMarketData(response.Market.FBarrayBytes);
            }
            if (response.Scout != null && response.Scout.Cell != null)
            {
                MapViewCache.NotifyMainCityCell(response.Scout.Cell);
            }
        }
    }
    private static void _SignResponse(MapResponse response, Message requestMessage) {
        // Only a response with a Title is signed; the UTF-8 bytes of the Title go to the
        // encryption service.
        if (response != null && response.Error == null && response.Title != null) {
            byte[] signature = EncryptionService.Current.GetServicePubKeySignature(System.Text.Encoding.UTF8.GetBytes(response.Title));
            // A null signature sends nothing; otherwise it goes out base64-encoded in a new
            // BaseRequest.
            if (signature != null)
            {
                Message.RequestBuilder request = new Message.RequestBuilder();
                BaseRequest baseRequest = new BaseRequest();
                baseRequest.Signature = Convert.ToBase64String(signature);
                request.Send(baseRequest);
            }
        }
    }
} // class
