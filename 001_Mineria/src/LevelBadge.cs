using UnityEngine;
using Mineria.GUI;

/// <span class="code-summary">Control that holds a level value.</span>
public sealed class LevelBadge : UIControl
{
    /// <summary>
    /// Set only by the constructor, so a badge never changes its level.
    /// </summary>
    private int level;

    /// <span class="code-summary">Initializes a new instance of the class.</span>
    public LevelBadge(GameObject gameObject, int value) :
        base(StringTable.Get2(1990715700), gameObject)
    {
        level = value;
    }

    /// <span class="code-summary">Gets the level.</span>
    public int GetLevel()
    {
        return level;
    }
}
