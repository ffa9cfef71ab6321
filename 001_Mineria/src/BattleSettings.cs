using fastJSON;

/// <summary>
/// How the client runs a battle: the step length and command delay in milliseconds, and the ammo
/// records that projectiles fly with, by name and id.
/// </summary>
public sealed class BattleSettings
{
    public static BattleSettings Current = new BattleSettings();

    [SerializedName("A")]
    public int StepLength = 100;

    [SerializedName("B")]
    public int CommandDelay = 500;

    [SerializedName("C")]
    public DataRecord[] Ammo;

    /// <summary>
    /// An ammo the settings don't list flies with no speed: it lands after the flat delay.
    /// </summary>
    public DataRecord FindAmmo(string name, int id)
    {
        if (Ammo != null)
        {
            foreach (DataRecord each in Ammo)
            {
                if (name != null ? each.Name == name : each.Id == id)
                    return each;
            }
        }
        return new DataRecord { Id = id, Name = name };
    }
}
