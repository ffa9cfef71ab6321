/// <summary>
/// Reads the player's bonuses: [bonus id, thousandths] pairs.
/// </summary>
public static class BonusCalculator
{
    /// <summary>
    /// The bonus of the id as a fraction (250 gives 0.25); 0 when the player has none.
    /// </summary>
    public static float GetBonus(int id, long[][] bonus)
    {
        if (bonus != null)
        {
            foreach (long[] entry in bonus)
            {
                if (entry[0] == id)
                    return entry[1] / 1000f;
            }
        }
        return 0f;
    }
}
