/*
 * A mutable 2D point with public float fields and a Euclidean distance. Implicit conversions to
 * and from Unity's Vector2 build a new value with the same X and Y each way.
 */
using System;
using UnityEngine;

/// <summary>
/// A map position with float coordinates.
/// </summary>
public class PointF
{
    public float X;
    public float Y;

    public PointF()
    {
    }

    public PointF(float x, float y)
    {
        this.X = x;
        this.Y = y;
    }

    public float Distance(PointF other)
    {
        float dx = other.X - this.X;
        float dy = other.Y - this.Y;
        // For (0,0) and (3,4), dx is 3 and dy is 4, so the result is sqrt(25) = 5.
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    public static implicit operator Vector2(PointF p)
    {
        return new Vector2(p.X, p.Y);
    }

    public static implicit operator PointF(Vector2 v)
    {
        return new PointF(v.x, v.y);
    }
}
