/*
 * A point tied to a continent; MapLocation converts it through locator.fgj, so locator must be set
 * first.
 */
using Mineria.Data;
using UnityEngine;

public sealed class MapPoint : PointF
{
    public Continent locator = null;

    public PointF MapLocation => (PointF)this.locator.fgj((Vector2)this);
}
