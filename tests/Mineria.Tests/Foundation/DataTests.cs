/*
 * Checks fixed-point geometry and math (Fix64Rect, Fix64Circle, Lerp, Ceiling) and how
 * ResourceStock raises property-change events, singly or batched.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Data;
using Xunit;

public class DataTests
{
    /// <summary>
    /// Width and Height are full sizes about the centre, so Rect(0, 0, 4) spans -2 to 2 on both
    /// axes.
    /// </summary>
    static Fix64Rect Rect(int x, int y, int size)
    {
        return new Fix64Rect { Center = new Fix64Point(x, y), Width = (Fix64)size, Height = (Fix64)size };
    }

    [Fact]
    public void Fix64CircleMeetsARectAtItsEdgesAndCorners()
    {
        Fix64Rect rect = Rect(0, 0, 4);
        // The corner (2, -2) counts as inside, so edges are inclusive.
        Assert.True(rect.Contains(new Fix64Point(2, -2)));
        Assert.False(rect.Contains(new Fix64Point(2.01f, 0f)));

        Fix64Circle circle = new Fix64Circle { Center = new Fix64Point(5, 0), Radius = (Fix64)3 };
        // The circle at (5, 0) with radius 3 just reaches x = 2, and touching counts as meeting.
        Assert.True(circle.IntersectWith(rect));
        circle.Radius = (Fix64)2.99f;
        Assert.False(circle.IntersectWith(rect));

        // Off both spans the nearest point is the corner (2,2): (5,6) lies 5 from it, a 3-4-5 triangle.
        circle = new Fix64Circle { Center = new Fix64Point(5, 6), Radius = (Fix64)5 };
        Assert.True(circle.IntersectWith(rect));
        circle.Radius = (Fix64)4.99f;
        Assert.False(circle.IntersectWith(rect));
        // Lerp at 0.25 between 0 and 1 gives exactly one quarter; Ceiling lifts 1.25 to 2.
        Assert.Equal(Fix64.One / (Fix64)4, Fix64.Lerp(Fix64.Zero, Fix64.One, (Fix64)0.25f));
        Assert.Equal(2, (int)Fix64.Ceiling((Fix64)1.25f));
    }

    [Fact]
    public void ModelChangesAreRaisedOnceAndBatchedBetweenBeginAndEndUpdate()
    {
        ResourceStock stock = new ResourceStock();
        List<PropertyChangedEventArgs> events = new List<PropertyChangedEventArgs>();
        stock.PropertyChanged += (sender, e) => events.Add(e);

        stock.Crystal = 5;
        stock.Crystal = 5;
        // Setting the same value a second time raises no second event.
        Assert.Single(events);
        Assert.True(new PropertyNameCollection(events[0]).Contains("Mithril", "Crystal"));

        stock.BeginUpdate();
        stock.Gold = 7;
        stock.Mithril = 3;
        stock.Gold = 8;
        Assert.Single(events);
        // Between BeginUpdate and EndUpdate nothing is raised. EndUpdate then raises one event
        // naming each changed property once, even though Gold was set twice.
        stock.EndUpdate();
        Assert.Equal(2, events.Count);
        PropertyNameCollection names = new PropertyNameCollection(events[1]);
        Assert.True(names.Contains("Gold") && names.Contains("Mithril"));
        Assert.False(names.Contains("Crystal"));
    }
}
