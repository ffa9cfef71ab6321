// Modes and states of the game's dialogs and controls, nested where their users name them so.

public abstract partial class GridDialogBase
{
	public enum LayoutMode
	{
		Horizontal,
		HorizontalExpandable,
		Vertical,
		Default = HorizontalExpandable,
		Grid = HorizontalExpandable
	}
}

public sealed partial class ValidatedInputField
{
	public enum InputStatus
	{
		Normal,
		Invalid,
		Valid,
		Error,
		Loading
	}

	public enum ColorMode
	{
		Normal,
		Matched
	}

	public enum ValueDisplayMode
	{
		Hidden,
		Shown
	}
}

public sealed partial class UIInputValidator
{
	public enum ValidationMode
	{
		None,
		Integer,
		Float,
		Alphanumeric,
		AlphanumericWithDot,
		AlphanumericWithDotAndHash,
		Username,
		Name,
		PrintableAscii
	}
}

public sealed partial class RadialMenu
{
	private enum DragMode
	{
		IDLE,
		PULL_SIGN,
		CHANGE_ZOOM
	}
}

public sealed partial class GuildPanel
{
	public enum GuildPanelMode
	{
		Ranking,
		Search,
		// The guild dialog's names for the same lists: the applicants are searched for, the
		// invited are ranked.
		Applicants = Search,
		Invitations = Ranking
	}
}

public sealed partial class TimeFormatter
{
	public enum TimeFormatStyle
	{
		Detailed,
		Single,
		Fractional,
		Compact,
		// Names some callers use for the same four styles.
		Normal = Detailed,
		Uptime = Detailed,
		Integer = Single,
		Minute = Single,
		ms = Compact,
		Time = Compact,
		Exmp_Time_HHmmss = Compact
	}
}

/// <summary>
/// Resource names that are not hidden behind the string table.
/// </summary>
public static class Prefabs
{
	public const string Dialog_Troop_Level_Select = "Dialog_Troop_Level_Select";
	public const string Troop_Level_Dialog = "Troop_Level_Dialog";
	public const string Army_Info_Ack = "Army_Info_Ack";
	public const string AckItemListRefresh = "AckItemListRefresh";
}

public static class ResourcePath
{
	public const string UI_PATH = "UI/";
}
