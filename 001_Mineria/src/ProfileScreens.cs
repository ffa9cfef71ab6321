/// <summary>
/// The teleport item (50): once the player confirms, the main city moves with it.
/// </summary>
public static class ProfileScreens
{
    public static void BeginTeleport(Player player)
    {
        GameItem item = ItemDatabase.Current.GetItem(50);
        ConfirmDialog.ShowQuestion(item.Name, item.NameForInfoDialog).Show(delegate (int button)
        {
            if (button == 0)
            {
                player.MainCity.RelocateToMap(50);
            }
        });
    }
}
