/*
 * Checks Geom2d's parsing and clipping. Rect.Parse accepts spaces around the commas and reads back
 * its own ToString. Size.Parse also takes a space as the separator and negative values. A rect
 * given only three numbers throws FormatException.
 */
using System;
using Xunit;
using Rect = Geom2d.Rect;

// The rectangle rules that GUI layouts rest on: reading a layout's rect and clipping.
public class LayoutGeometryTests
{
    [Fact]
    public void RectFromALayoutStringRoundTrips()
    {
        Rect r = Rect.Parse(" 10, 20 ,30,40");
        Assert.Equal(new Rect(10, 20, 30, 40), r);
        Assert.Equal(r, Rect.Parse(r.ToString()));
        Assert.Equal(new Geom2d.Size(5, -6), Geom2d.Size.Parse("5 -6"));
        Assert.Throws<FormatException>(() => Rect.Parse("1,2,3"));
    }

    [Fact]
    public void IntersectAndUnionOfRects()
    {
        Rect a = new Rect(0, 0, 10, 10), b = new Rect(5, 5, 10, 10);
        // a spans 0 to 10 on each axis and b spans 5 to 15, so the overlap starts at 5 and is 5
        // wide and 5 high.
        Assert.Equal(new Rect(5, 5, 5, 5), a.Intersect(b));
        Assert.True(a.Intersect(new Rect(20, 20, 1, 1)).IsEmpty);
        Rect u = a;
        u.Union(b);
        Assert.Equal(new Rect(0, 0, 15, 15), u);
        Rect e = Rect.Empty;
        // Union with an empty rect yields the other rect unchanged.
        e.Union(b);
        Assert.Equal(b, e);
    }
}
