/*
 * Shows a hosted guild screen whose menu grid and content area depend on whether a guild is given
 * and whether the current player belongs to it. _InitializeDialog fills the grid with
 * GuildMenuItem entries that each carry an OnSelect action, and the grid's selection callback runs
 * that action. Most actions build a control on the "Background" child and pass it to ChangePage,
 * which destroys the previous page and stretches the new one over that anchor. Player and guild
 * change handlers keep the counts on some entries current until _DestroyDialog unsubscribes them.
 * Back first walks the grid's page history, and the dialog can rebuild itself on return once the
 * player has gained a guild.
 */
namespace GameHost.GUI.Dialog {
	using GameHost;
	using GameHost.GUI;
	using Mineria;
	using Mineria.Data;
	using Mineria.GUI;
	using Mineria.Network;
	using SH.Model;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using UnityEngine;

	public class GuildDialog : UIDialog, IDisposable, IHostedDialog, IHostedDialogBackAction {
		/// <summary>
		/// The "Background" child; every page control is created under it and anchored to fill it.
		/// </summary>
		private GameObject _anchor;
		private UIControl _page;
		/// <summary>
		/// Holds the menu entries and their selection history, which OnBack consults before letting
		/// the host close this dialog.
		/// </summary>
		private ItemGrid _pageController;
		/// <summary>
		/// Set by OnRemoved when a child dialog covers this one while the player has no guild and
		/// no guild is shown; GoBack then rebuilds if a guild exists.
		/// </summary>
		private bool _rebuildOnGoBack;
		/// <summary>
		/// The guild shown; null selects the menu for a player without a guild (listing, create,
		/// search, invites).
		/// </summary>
		private Guild _sourceData;

		public Guild Data {
			get {
				return _sourceData;
			}
		}

		/// <summary>
		/// Picks one of three menus: no guild gives four entries and a player subscription only; a
		/// guild the player belongs to gives five or six entries and both subscriptions; any other
		/// guild gives three entries and no subscriptions.
		/// </summary>
		protected void _InitializeDialog(Guild data, string page) {
			_host.Title = Localization.Get("GuildInfoPagesTitle");
			_sourceData = data;
			_page = null;
			_anchor = DialogObject.GetChild("Background");
			this._pageController = new ItemGrid(DialogObject.GetChild(StringTable.Get2(1990713157), StringTable.Get2(1990719509)));
			// Every selection is routed through _SelectPage to the entry's OnSelect, so each entry
			// added below needs that action set.
			this._pageController.SetSelectionCallback(new ItemGrid.ItemGridCallback(this._SelectPage));
			if (data == null) {
				// _DestroyDialog removes this handler unconditionally, matching the two branches
				// that add it.
				Player.Current.PropertyChanged += new PropertyChangedEventHandler(HandlePlayerUpdate);
				this._pageController.SetPages(null, new ListItem[] {
					new GuildMenuItem() {
						pageName = "GuildListingPage",
						title = Localization.Get("GuildListingsTitle"),
						iconName = "GenericTitle60",
						iconSize = new Vector2(60f, 64f),
						OnSelect = new Action(this.ShowApplyPage)
					},
					new GuildMenuItem() {
						pageName = "GuildCreatePage",
						title = Localization.Get("GuildCreateTitle"),
						iconName = "GuildCreateTitle64",
						iconSize = new Vector2(64f, 64f),
						OnSelect = new Action(this.ShowCreatePage)
					},
					new GuildMenuItem() {
						pageName = "GuildListingsPage",
						title = Localization.Get("GuildListingsTitle"),
						iconName = "GuildListingsTitle64",
						iconSize = new Vector2(56f, 64f),
						OnSelect = new Action(this.ShowSearchPage)
					},
					new GuildMenuItem() {
						pageName = "GuildInvitesBasePage",
						title = Localization.Get("GuildInvitesTitle"),
						iconName = "GenericTitle64",
						iconSize = new Vector2(64f, 48f),
						pageData = Player.Current.InviteCount,
						flag = true,
						OnSelect = new Action(this.ShowInvitesPages)
					}
				});
				// Default page; a page name passed in is applied later and overrides it.
				this.SelectPage("GuildListingPage");
			} else if (Player.Current.IsInGuild(_sourceData)) {
				Player.Current.PropertyChanged += new PropertyChangedEventHandler(HandlePlayerUpdate);
				// Removed in _DestroyDialog, which checks _sourceData first, so only this branch
				// ever needs the guild unsubscribe.
				_sourceData.PropertyChanged += new PropertyChangedEventHandler(HandleGuildUpdate);
				List<GuildMenuItem> pages = new List<GuildMenuItem>();
				pages.Add(new GuildMenuItem() {
					pageName = "GuildInfoPage",
					title = Localization.Get("GuildInfoTitle"),
					iconName = "GuildListingsTitle64",
					iconSize = new Vector2(56f, 64f),
					OnSelect = new Action(this.ShowApplicationsPage)
				});
				pages.Add(new GuildMenuItem() {
					pageName = "GuildMembersPage",
					title = Localization.Get("GuildMembersTitle"),
					iconName = "GuildMemberProfileIconSprite",
					iconSize = new Vector2(64f, 76f),
					OnSelect = new Action(this.ShowRanksPage)
				});
				// When gifts are disabled this entry is absent, so HandlePlayerUpdate's Find
				// returns null and the gift count update is skipped.
				if (!GameConfig.Current.GuildGiftDisabled) {
					pages.Add(new GuildMenuItem() {
						pageName = "GuildGiftsPage",
						title = Localization.Get("GuildGiftsTitle"),
						iconName = "GenericTitle60",
						iconSize = new Vector2(60f, 64f),
						pageData = Player.Current.GiftCount,
						OnSelect = new Action(this.ShowGiftsPage)
					});
				}
				pages.Add(new GuildMenuItem() {
					pageName = "GuildApplicantsPage",
					title = Localization.Get("GuildApplicantsTitle"),
					iconName = "GenericTitle64",
					iconSize = new Vector2(64f, 48f),
					pageData = _sourceData.ApplicantCount,
					flag = true,
					OnSelect = new Action(this.ShowApplicantsPages)
				});
				pages.Add(new GuildMenuItem() {
					pageName = "GuildDonationPage",
					title = Localization.Get("GuildDonationTitle"),
					iconName = "GuildTileBG64",
					iconSize = new Vector2(64f, 64f),
					OnSelect = new Action(this.ShowMembersPage)
				});
				pages.Add(new GuildMenuItem() {
					pageName = "GuildRanksPage",
					title = Localization.Get("GuildRanksTitle"),
					iconName = "GuildBannerIconRanksSprite",
					iconSize = new Vector2(66f, 68f),
					OnSelect = new Action(this.ShowSettingsPage)
				});
				this._pageController.SetPages(null, pages.ToArray());
				this.SelectPage("GuildInfoPage");
			} else {
				// Viewing a guild the player is not in: no subscriptions are made, so these
				// entries carry no counts to refresh.
				this._pageController.SetPages(null, new ListItem[] {
					new GuildMenuItem() {
						pageName = "GuildInfoPage",
						title = Localization.Get("GuildInfoTitle"),
						iconName = "GuildListingsTitle64",
						iconSize = new Vector2(56f, 64f),
						OnSelect = new Action(this.ShowApplicationsPage)
					},
					new GuildMenuItem() {
						pageName = "GuildMembersPage",
						title = Localization.Get("GuildMembersTitle"),
						iconName = "GuildMemberProfileIconSprite",
						iconSize = new Vector2(64f, 76f),
						OnSelect = new Action(this.ShowRanksPage)
					},
					new GuildMenuItem() {
						pageName = "GuildDonationPage",
						title = Localization.Get("GuildDonationTitle"),
						iconName = "GuildTileBG64",
						iconSize = new Vector2(64f, 64f),
						OnSelect = new Action(this.ShowMembersPage)
					}
				});
				this.SelectPage("GuildInfoPage");
			}
			// Places the grid near the top of the host view; for a view height of 1136 the y is
			// 568 - 58 = 510.
			UpdatePositions();
			if (_sourceData != null) {
				// Refreshes any given guild by id; the response is copied into the existing
				// _sourceData, so the guild subscription made above stays on the same object.
				CommandRequest905 request = new CommandRequest905();
				GuildJoinRequest query = new GuildJoinRequest();
				query.GuildId = _sourceData.Id;
				request.Send(query).SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(this.HandleGuildInfoResponse));
			}
			// Applied after the default selection, so a requested page replaces it.
			if (!string.IsNullOrEmpty(page)) {
				this._pageController.SelectPage(page);
			}
		}

		/// <summary>
		/// When the watched property changes, copies ApplicantCount into the top-level applicants
		/// entry and into the sub-entry created by ShowApplicantsPages; whichever set the grid is
		/// not showing is not found and is skipped.
		/// </summary>
		private void HandleGuildUpdate(object sender, PropertyChangedEventArgs args) {
			PropertyNameCollection names = new PropertyNameCollection(args);
			if (names.Contains(StringTable.Get2(1990668432))) {
				ListItem item = this._pageController.Find("GuildApplicantsPage");
				if (item != null) {
					item.pageData = _sourceData.ApplicantCount;
					this._pageController.SetPage(item);
				}
				item = this._pageController.Find(StringTable.Get2(1990668453));
				if (item != null) {
					item.pageData = _sourceData.ApplicantCount;
					this._pageController.SetPage(item);
				}
			}
		}

		/// <summary>
		/// Without a guild, invite counts go to the invites entry and the received-invites
		/// sub-entry from ShowInvitesPages; with a guild, only the gift count is refreshed, a
		/// branch reached only from the member menu since only it subscribes here.
		/// </summary>
		private void HandlePlayerUpdate(object sender, PropertyChangedEventArgs args) {
			PropertyNameCollection names = new PropertyNameCollection(args);
			if (_sourceData == null) {
				if (names.Contains("InviteCount")) {
					ListItem item2 = this._pageController.Find("GuildInvitesBasePage");
					if (item2 != null) {
						item2.pageData = Player.Current.InviteCount;
						this._pageController.SetPage(item2);
					}
					item2 = this._pageController.Find("GuildInvitesPage");
					if (item2 != null) {
						item2.pageData = Player.Current.InviteCount;
						this._pageController.SetPage(item2);
					}
				}
			} else if (names.Contains(StringTable.Get2(1990708790))) {
				ListItem giftItem = this._pageController.Find("GuildGiftsPage");
				if (giftItem != null) {
					giftItem.pageData = Player.Current.GiftCount;
					this._pageController.SetPage(giftItem);
				}
			}
		}

		public void ShowPlayerPublicProfile(Player value) {
			MailService.Show(_host, value);
		}

		/// <summary>
		/// Converts the member to LordInfo before opening the same service used for a Player.
		/// </summary>
		public void ShowPlayerPublicProfile(GuildMember value) {
			MailService.Show(_host, LordInfo.FromGuildMember(value));
		}

		public void ShowGuildPublicProfile(Guild value) {
			// Opens another GuildDialog in the same host for the chosen guild.
			GuildDialog.Show(_host, value);
		}

		public UIDialog Dialog {
			get {
				return this;
			}
		}

		public IHostedDialogBackAction BackAction {
			get {
				return this;
			}
		}

		/// <summary>
		/// Reactivates the object hidden in OnRemoved and restores the title. If a rebuild was
		/// flagged and the player now has guild info, this dialog closes and a new one is built for
		/// the current guild, so the member menu appears; the returned dialog is the one the host
		/// should keep.
		/// </summary>
		public IHostedDialog GoBack(IHostingDialog host, IHostedDialog child) {
			IHostedDialog hostedDialog = this;
			DialogObject.SetActive(true);
			_host.Title = Localization.Get("GuildInfoPagesTitle");
			if (_rebuildOnGoBack && Player.Current.GuildInfo != null) {
				// The host is copied before CloseDialog so the replacement can be created in the
				// same host.
				IHostingDialog drawHost = _host;
				CloseDialog();
				hostedDialog = UIDialog.CreateDialog<GuildDialog>(drawHost, "GuildDialog", Player.Current.CurrentGuild, null);
			}
			return hostedDialog;
		}

		public Type DialogType {
			get {
				return base.GetType();
			}
		}

		/// <summary>
		/// Returns false after stepping the grid back one page while its history holds more than
		/// one entry; with one or fewer it returns true and the host handles the back.
		/// </summary>
		public bool OnBack(IHostingDialog host) {
			bool flag = true;
			if (_pageController.GetHistoryCount() > 1) {
				_pageController.Back();
				flag = false;
			}
			return flag;
		}

		public void OnRemoved(IHostingDialog host, IHostedDialog child) {
			// A non-null child means another dialog is stacked over this one, so this one is
			// hidden and kept; a null child means this dialog itself was removed and is disposed.
			if (child != null) {
				_rebuildOnGoBack = Player.Current.GuildInfo == null && _sourceData == null;
				DialogObject.SetActive(false);
			} else {
				Dispose();
			}
		}

		/// <summary>
		/// Closes this dialog and shows a fresh one for the player's current guild in the same
		/// host.
		/// </summary>
		public GuildDialog ReopenDialog() {
			IHostingDialog host = _host;
			CloseDialog();
			return GuildDialog.Show(host);
		}

		protected override void _DestroyDialog() {
			// Unsubscribes before the grid and page are destroyed so no handler runs against
			// destroyed controls.
			Player.Current.PropertyChanged -= new PropertyChangedEventHandler(HandlePlayerUpdate);
			if (_sourceData != null) {
				_sourceData.PropertyChanged -= new PropertyChangedEventHandler(HandleGuildUpdate);
			}
			ReferenceUtil.DestroyAndClear(ref _page);
			ReferenceUtil.DestroyAndClear(ref _pageController);
			base._DestroyDialog();
		}

		private void UpdatePositions() {
			this._pageController.GetBackground().transform.localPosition = new Vector3(0f, (_host.ViewRect.height / 2f) - 58f, 0f);
		}

		/// <summary>
		/// The old page is always destroyed first; a null value leaves the area empty. The new
		/// page's widget gets zero-offset anchors at relative 0 and 1 on each side, so it covers
		/// the anchor exactly, then panel depth and nested anchors are refreshed to follow the new
		/// layout.
		/// </summary>
		private void ChangePage(UIControl value) {
			ReferenceUtil.DestroyAndClear(ref this._page);
			this._page = value;
			if (this._page != null) {
				UIWidget component = this._page.UIObject.GetComponent<UIWidget>();
				if (component != null) {
					component.bottomAnchor.target = _anchor.transform;
					component.leftAnchor.target = _anchor.transform;
					component.rightAnchor.target = _anchor.transform;
					component.topAnchor.target = _anchor.transform;
					component.bottomAnchor.Set(0f, 0f);
					component.leftAnchor.Set(0f, 0f);
					component.rightAnchor.Set(1f, 0f);
					component.topAnchor.Set(1f, 0f);
					component.ResetAnchors();
					component.UpdateAnchors();
				}
				_host.Dialog.AdjustPanelDepth(this._page.UIObject);
				UiRefresh.ResetAnchorsRecursive(this._page.UIObject);
			}
		}

		/// <summary>
		/// Every grid entry must be a GuildMenuItem, since the cast result is called without a null
		/// check; the controller and value arguments are not used.
		/// </summary>
		private void _SelectPage(ItemGrid controller, ListItem page, bool value) {
			GuildMenuItem menuItem = page as GuildMenuItem;
			menuItem.OnSelect();
		}

		public void SelectPage(string value) {
			this._pageController.SelectPage(value);
		}

		public static GuildDialog Show(IHostingDialog host) {
			return GuildDialog.Show(host, Player.Current.CurrentGuild);
		}

		/// <summary>
		/// Opens a new full-screen host for the guild instead of using an existing one.
		/// </summary>
		public static GuildDialog Show(Guild value) {
			FullScreenDialog record = FullScreenDialog.ShowRed();
			return GuildDialog.Show(record, value);
		}

		public static GuildDialog Show(IHostingDialog host, Guild data) {
			return GuildDialog.Show(host, data, null);
		}

		public static GuildDialog Show(IHostingDialog host, Guild data, string page) {
			// data and page are passed through to _InitializeDialog; the dialog is then registered
			// with the host so its back and removal callbacks are used.
			GuildDialog spawn = UIDialog.CreateDialog<GuildDialog>(host, "GuildDialog", data, page);
			host.HostDialog(spawn);
			return spawn;
		}

		private void ShowApplyPage() {
			ChangePage(new GuildApplyControl(_anchor, new Action(this.ShowListingsPage), new Action(this.ShowCreateGuildPage)));
		}

		private void ShowSearchPage() {
			SearchPanel record = new SearchPanel(_anchor, false);
			record.AddSelectionHandler(new Callback<GuildListItem>(this.OnGuildItemSelected));
			ChangePage(record);
		}

		private void ShowCreatePage() {
			// The create panel opens only when HasBuildingLevel(0, 5) holds for the main city.
			// Otherwise the warning names the building found with the same two arguments, and the
			// grid goes back to the listing page so the refused entry does not stay selected.
			if (Player.Current.MainCity.HasBuildingLevel(0L, 5L)) {
				ChangePage(new GuildCreatePanel(_anchor, this));
			}
			else {
				MessageBox.Show(TimeFormatter.FormatLocalized("GuildJoinRequirementsWarning", new object[] { BuildingDatabase.Current.GetBuilding(0L, 5L).Name, 5 }));
				this.SelectPage("GuildListingPage");
			}
		}

		private void ShowInvitesPages() {
			// Replaces the grid's entries with two invite sub-pages keyed under the invites entry;
			// the first carries the invite count that HandlePlayerUpdate keeps current.
			this._pageController.SetPages("GuildInvitesBasePage", new ListItem[] {
				new GuildMenuItem() {
					pageName = "GuildInvitesPage",
					title = Localization.Get("PlayerInviteTitle"),
					iconSize = new Vector2(60f, 64f),
					pageData = Player.Current.InviteCount,
					OnSelect = new Action(this.ShowReceivedInvites)
				},
				new GuildMenuItem() {
					pageName = StringTable.Get2(1990668331),
					title = Localization.Get("GuildListingsTitle"),
					iconSize = new Vector2(64f, 64f),
					OnSelect = new Action(this.ShowInviteListings)
				}
			});
			this.SelectPage("GuildInvitesPage");
		}

		private void ShowApplicationsPage() {
			ChangePage(new ApplicationsControl(_anchor, this));
		}

		private void ShowRanksPage() {
			ChangePage(new RankControl(_anchor, this));
		}

		private void ShowGiftsPage() {
			ChangePage(new GiftControl(_anchor));
		}

		private void ShowApplicantsPages() {
			// Builds three applicant sub-pages under the applicants entry; _sourceData must be
			// set, which holds because only the member menu offers this entry. The first entry's
			// name matches the one HandleGuildUpdate refreshes and the one selected below.
			this._pageController.SetPages("GuildApplicantsPage", new ListItem[] {
				new GuildMenuItem() {
					pageName = StringTable.Get2(1990668453),
					title = Localization.Get("PlayerInviteTitle"),
					iconSize = new Vector2(60f, 64f),
					pageData = _sourceData.ApplicantCount,
					OnSelect = new Action(this.ShowApplicants)
				},
				new GuildMenuItem() {
					pageName = StringTable.Get2(1990669266),
					title = Localization.Get("GuildListingsTitle"),
					iconSize = new Vector2(64f, 64f),
					OnSelect = new Action(this.ShowInvitations)
				},
				new GuildMenuItem() {
					pageName = StringTable.Get2(1990669299),
					title = Localization.Get(StringTable.Get2(1990669206)),
					iconSize = new Vector2(64f, 64f),
					OnSelect = new Action(this.ShowPlayerSearchPage)
				}
			});
			this.SelectPage(StringTable.Get2(1990668453));
		}

		private void ShowMembersPage() {
			ChangePage(new MembersControl(_anchor, this));
		}

		private void ShowSettingsPage() {
			ChangePage(new GuildSettingsControl(_anchor, this));
		}

		/// <summary>
		/// On failure nothing changes and the dialog keeps the data it was given.
		/// </summary>
		private void HandleGuildInfoResponse(GuildResponse response, Message message) {
			if (BaseResponse.SUCCESS(response)) {
				this._sourceData.Assign(response.GuildData);
			}
		}

		/// <summary>
		/// Passed to the apply control; changing the grid selection runs the listing entry's
		/// OnSelect.
		/// </summary>
		private void ShowListingsPage() {
			this.SelectPage("GuildListingsPage");
		}

		private void ShowCreateGuildPage() {
			this.SelectPage("GuildCreatePage");
		}

		private void OnGuildItemSelected(GuildListItem item) {
			// Converts the item's world position to screen pixels, then to UI units by dividing by
			// the UI scale. The rect is centered on it: a center of (400, 300) with a 200 by 80
			// item gives Rect(300, 260, 200, 80).
			Vector3 vector = UICamera.current.camera.WorldToScreenPoint(item.UIObject.transform.position) / StorageHelper.GetUiScale();
			ItemInfoOpener.Show(new Rect(vector.x - item.Item.width / 2, vector.y - item.Item.height / 2, item.Item.width, item.Item.height), item.Data as Guild, this);
		}

		private void ShowReceivedInvites() {
			ChangePage(new ContributionControl(_anchor, this, ContributionControl.ContributionMode.Invites));
		}

		private void ShowInviteListings() {
			ChangePage(new ContributionControl(_anchor, this, ContributionControl.ContributionMode.Listings));
		}

		private void ShowApplicants() {
			ChangePage(new GuildPanel(_anchor, this, GuildPanel.GuildPanelMode.Applicants));
		}

		private void ShowInvitations() {
			ChangePage(new GuildPanel(_anchor, this, GuildPanel.GuildPanelMode.Invitations));
		}

		private void ShowPlayerSearchPage() {
			GuildSearchControl record = new GuildSearchControl(_anchor, false);
			record.AddSelectionListener(new Callback<ListItemEventArgs>(this.OnPlayerItemSelected));
			ChangePage(record);
		}

		private void OnPlayerItemSelected(ListItemEventArgs item) {
			Vector3 vector = UICamera.current.camera.WorldToScreenPoint(item.UIObject.transform.position) / StorageHelper.GetUiScale();
			// Same placement as OnGuildItemSelected, opening player info for the selected row's
			// data.
			PlayerInfoOpener.Show(new Rect(vector.x - item.Item.width / 2, vector.y - item.Item.height / 2, item.Item.width, item.Item.height), item.Data as Player, this);
		}

		/// <summary>
		/// A grid entry plus the action _SelectPage runs when it is chosen.
		/// </summary>
		private sealed class GuildMenuItem : ListItem {
			public Action OnSelect;
		}
	}
}
