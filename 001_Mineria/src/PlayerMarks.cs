using Mineria.Data;

/// <summary>
/// The player's map bookmarks: each mark's Sender names its continent, Category and Rank its
/// local coordinates.
/// </summary>
public sealed class PlayerMarks
{
    public ObservableList<MailMessage> Items = new ObservableList<MailMessage>();
}
