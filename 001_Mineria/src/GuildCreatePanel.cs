/*
 * Builds the guild creation panel: it sizes the layout from the UI size, shows the founding price,
 * and wires the symbol, language and create buttons plus two validated inputs for name and short
 * code. When either input loses focus, it triggers an availability request whose response is
 * handled on the main thread through a small context object. TryCreateGuild runs a chain of
 * checks. When gold is short, it offers a purchase that reruns the chain.
 */
using System;
using Mineria.GUI;
using GameHost.GUI.Dialog;
using SH.Model;
using UnityEngine;

public sealed partial class GuildCreatePanel : UIControl
{
	private GuildDialog _dialog;

	private DualLayerPrefabView _symbolView;

	private ValidatedInputField _guildName;

	private ValidatedInputField _guildShortName;

	private string _selectedLanguage;

	public GuildCreatePanel(GameObject parent, UIDialog dialog)
		: base("_createGuildPanel", parent)
	{
		_dialog = dialog as GuildDialog;
		Vector2 screenSize = StorageHelper.GetUiSize();
		UIWidget child = base.UIObject.GetChild<UIWidget>("_mainContainer");
		// Width is the UI width minus 650 and y is half the height minus 120; a 1920x1080 UI gives
		// width 1270 and y 420.
		child.width = (int)(screenSize.x - 650f);
		child.transform.localPosition = new Vector3(0f, screenSize.y / 2f - 120f, 0f);
		child.GetChild<UILabel>("_globalResourceTypeView", "_iconAndValue", "_resourceValue").text = GameConfig.Current.guild_foundation_price.ToString("#,#");
		// The symbol icon and its clickable parent share one string-table child path.
		_symbolView = new DualLayerPrefabView(child.GetChild(StringTable.Get2(1990707194), "_iconAndValue", "_resourceIcon"));
		child.GetChild(StringTable.Get2(1990707194), "_iconAndValue").GetEventListener().onClick = HandleBtnSymbol;
		_guildName = new ValidatedInputField(child.GetChild<UIInput>("_nameInput"));
		_guildName.AddChangeListener(HandleGuildNameAvailable);
		_guildShortName = new ValidatedInputField(child.GetChild<UIInput>("_shortNameInput"));
		_guildShortName.AddChangeListener(HandleNameShortAvailable);
		child.GetChild("_languageContainer").GetEventListener().onClick = HandleBtnLanguage;
		child.GetChild("_globalResourceTypeView", "_iconAndValue").GetEventListener().onClick = HandleBtnCreate;
		// Starts with the first listed language.
		SetSelectedLanguage(Guild.Languages[0]);
	}

	public string GetSelectedLanguage()
	{
		return _selectedLanguage;
	}

	public void SetSelectedLanguage(string language)
	{
		_selectedLanguage = language;
		base.UIObject.GetChild<UILabel>("_languageContainer", "_currentLanguage").text = Localization.Get(_selectedLanguage);
	}

	private void TryCreateGuild()
	{
		// Checks run in order and stop at the first failure: no current guild, main-city
		// requirement, gold, name length, name status, short code, short code status.
		if (Player.Current.GuildInfo != null)
		{
			MessageBox.ShowError(ServerErrorCode.ERROR_GUILD_ALREADY_JOINED);
		}
		else if (!Player.Current.MainCity.MeetsRequirement(0L, 5L))
		{
			MessageBox.ShowError(TimeFormatter.FormatLocalized(StringTable.Get2(1990706950), new object[] { BuildingDatabase.Current.GetBuilding(0L, 5L).Name, 5 }));
		}
		else if (Player.Current.MainCity.GoldAvailable < GameConfig.Current.guild_foundation_price)
		{
			// The confirm cost is the gold-restore curve applied to the shortfall, rounded up; its
			// dismiss listener buys the shortfall and retries.
			ConfirmDialog2.Show((long)Math.Ceiling(MathUtils.EvaluateCurve(GameConfig.Current.GoldRestoreCost, GameConfig.Current.guild_foundation_price - Player.Current.MainCity.GoldAvailable))).AddDismissListener(OnGoldPurchased);
		}
		else if (string.IsNullOrEmpty(_guildName.GetInputField().value) || _guildName.GetInputField().value.Length < GameConfig.Current.guild_name_length)
		{
			MessageBox.ShowToast(Localization.Get("id_please_enter_your_guild_name"));
		}
		else if (_guildName.GetStatus() != ValidatedInputField.InputStatus.Valid)
		{
			MessageBox.ShowError(ServerErrorCode.ERROR_GUILD_NAME_ALREADY_EXISTS);
		}
		else if (string.IsNullOrEmpty(_guildShortName.GetInputField().value))
		{
			MessageBox.ShowToast(Localization.Get("id_please_enter_your_guild_abbreviation"));
		}
		else if (_guildShortName.GetStatus() != ValidatedInputField.InputStatus.Valid)
		{
			MessageBox.ShowError(ServerErrorCode.ERROR_GUILD_SHORT_CODE_ALREADY_EXISTS);
		}
		else
		{
			GuildCreateContext context = new GuildCreateContext();
			context.owner = this;
			context.cache = DataCache.GetInstance();
			GuildCreateRequest request = new GuildCreateRequest();
			GuildJoinRequest parameters = new GuildJoinRequest();
			parameters.Name = _guildName.GetInputField().value;
			parameters.ShortCode = _guildShortName.GetInputField().value;
			// The chosen symbol style is packed into a single value for the request.
			parameters.InGameType = _symbolView.GetStyle().Pack();
			parameters.Language = _selectedLanguage;
			// The response is handled on the main thread by the context, which holds this panel
			// and the data cache.
			request.Send(parameters).SetMainThreadHandler(context.HandleCreateResponse);
		}
	}

	protected override void _DisposeInternal()
	{
		// Destroys and clears both input wrappers before the base dispose.
		ReferenceUtil.DestroyAndClear(ref _guildName);
		ReferenceUtil.DestroyAndClear(ref _guildShortName);
		base._DisposeInternal();
	}

	private void HandleBtnSymbol(GameObject go)
	{
		// Opens the picker on the current packed style; the closed handler copies the result back.
		SymbolPickerDialog.Show(_symbolView.GetStyle().Pack()).OnDialogClosed += SymbolDialogClosedHandler;
	}

	private void HandleGuildNameAvailable(ValidatedInputField c)
	{
		NameSubmitContext context = new NameSubmitContext();
		context.input = c;
		context.owner = this;
		// Names shorter than guild_name_length are marked Error at once without a request;
		// otherwise the field shows Loading and the request is sent.
		if (!string.IsNullOrEmpty(context.input.GetInputField().value) && context.input.GetInputField().value.Length >= GameConfig.Current.guild_name_length)
		{
			context.input.SetStatus(ValidatedInputField.InputStatus.Loading);
			SectionRequest request = new SectionRequest();
			GuildJoinRequest parameters = new GuildJoinRequest();
			parameters.Name = context.input.GetInputField().value;
			request.Send(parameters).SetMainThreadHandler(context.HandleNameResponse);
		}
		else
		{
			context.input.SetStatus(ValidatedInputField.InputStatus.Error);
		}
	}

	private void HandleNameShortAvailable(ValidatedInputField c)
	{
		CodeSubmitContext context = new CodeSubmitContext();
		context.input = c;
		context.owner = this;
		// The short code only needs to be non-empty before its availability request is sent.
		if (!string.IsNullOrEmpty(context.input.GetInputField().value))
		{
			context.input.SetStatus(ValidatedInputField.InputStatus.Loading);
			BoostDialog request = new BoostDialog();
			GuildJoinRequest parameters = new GuildJoinRequest();
			parameters.ShortCode = context.input.GetInputField().value;
			request.Send(parameters).SetMainThreadHandler(context.HandleCodeResponse);
		}
		else
		{
			context.input.SetStatus(ValidatedInputField.InputStatus.Error);
		}
	}

	private void HandleBtnLanguage(GameObject go)
	{
		// Labels are built in Guild.Languages order, so the chosen index maps straight back to
		// Guild.Languages.
		string[] array = new string[Guild.Languages.Length];
		for (int i = 0; i < Guild.Languages.Length; i++)
		{
			array[i] = Localization.Get(Guild.Languages[i]);
		}
		// Preselects the current language; IndexOf gives -1 when it is not in the list.
		OptionSelectDialog.ShowOptions(Localization.Get("id_available_languages"), array, 600, 128, System.Array.IndexOf(Guild.Languages, GetSelectedLanguage())).OnDialogClosed += SelectLanguageDialogClosedHandler;
	}

	private void HandleBtnCreate(GameObject go)
	{
		TryCreateGuild();
	}

	private void OnGoldPurchased()
	{
		// Buys exactly the current shortfall, then reruns every check.
		Player.Current.MainCity.BuyResources(Player.Current, 0L, 0L, GameConfig.Current.guild_foundation_price - Player.Current.MainCity.GoldAvailable);
		TryCreateGuild();
	}

	private void SymbolDialogClosedHandler(UIDialog d)
	{
		_symbolView.SetStyle((d as SymbolPickerDialog).GetResult());
	}

	private void SelectLanguageDialogClosedHandler(UIDialog d)
	{
		OptionSelectDialog dialog = d as OptionSelectDialog;
		// A negative index means nothing was chosen, so the language stays as it was.
		if (dialog.SelectedIndex() >= 0)
		{
			SetSelectedLanguage(Guild.Languages[dialog.SelectedIndex()]);
		}
	}

	private sealed partial class NameSubmitContext
	{
		/// <summary>
		/// Per-request state captured for the name-check callback.
		/// </summary>
		internal ValidatedInputField input;

		internal GuildCreatePanel owner;
	}

	private sealed partial class CodeSubmitContext
	{
		internal ValidatedInputField input;

		internal GuildCreatePanel owner;
	}

	private sealed partial class GuildCreateContext
	{
		internal DataCache cache;

		internal GuildCreatePanel owner;
	}
}
