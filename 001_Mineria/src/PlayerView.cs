using Mineria.Data;
using UnityEngine;

/// <summary>
/// The resources a replay shows for the player on the city panel: the record's stock at the
/// start, moved by what AddResource adds.
/// </summary>
public sealed class PlayerView : DisposableObject
{
    public PlayerView(ResourceStock status, GameObject cityPanel, IBattleContext context, bool watching)
    {
        if (status != null)
            AddResource(status.Crystal, status.Mithril, status.Gold);
    }

    public long Crystal { get { return m_Crystal; } }
    public long Mithril { get { return m_Mithril; } }
    public long Gold { get { return m_Gold; } }

    public void AddResource(long crystal, long mithril, long gold)
    {
        m_Crystal += crystal;
        m_Mithril += mithril;
        m_Gold += gold;
    }

    protected override void _DisposeInternal()
    {
    }

    private long m_Crystal;
    private long m_Mithril;
    private long m_Gold;
}
