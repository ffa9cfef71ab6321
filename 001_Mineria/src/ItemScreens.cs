using System;

/// <summary>
/// The truce item (49): once the player confirms, its shield buff starts and one item is used.
/// </summary>
public static class ItemScreens
{
    public static void ShowTruce(Player player)
    {
        GameItem item = ItemDatabase.Current.GetItem(49);
        ConfirmDialog.ShowQuestion(item.Name, item.NameForInfoDialog).Show(delegate (int button)
        {
            if (button == 0 && player.HasItem(49, 1) && player.OnUse_Buff(item, ServerClock.Now()))
            {
                player.R_Use_Item(49, 1);
            }
        });
    }
}
