/// <summary>
/// Reads the bonus a running buff item gives: [item id, value] pairs.
/// </summary>
public static class BuffCalculator
{
    public static int GetBonus(long[][] buffBonus, int itemId)
    {
        if (buffBonus != null)
        {
            foreach (long[] entry in buffBonus)
            {
                if (entry[0] == itemId)
                    return (int)entry[1];
            }
        }
        return 0;
    }
}
