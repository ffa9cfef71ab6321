using System.Collections.Generic;
using Mineria.Data;
using Xunit;

public class PathTests
{
    [Fact]
    public void FindsTheWayRoundAWall()
    {
        // A wall at x = 3 leaves only its bottom row (y = 4) open.
        BitGrid grid = new BitGrid(7, 5);
        for (int y = 0; y < 4; y++)
            grid[3, y] = true;
        IBattleGrid pathfinder = new PagedDataLoader<PathfindingRequest>();
        pathfinder.ApplyInformationLayout(grid);

        List<Point> path = pathfinder.CalculateClosestSingleUnitDivisions(1, 1, 5, 1, 1, 1);

        Assert.NotNull(path);
        Assert.Equal(new long[] { 1, 1 }, new[] { path[0].X, path[0].Y });
        Assert.Equal(new long[] { 5, 1 }, new[] { path[path.Count - 1].X, path[path.Count - 1].Y });
        // Entries are jump points on straight or diagonal lines; every tile between them is open.
        bool passedGap = false;
        for (int i = 1; i < path.Count; i++)
        {
            long x = path[i - 1].X, y = path[i - 1].Y;
            while (x != path[i].X || y != path[i].Y)
            {
                x += System.Math.Sign(path[i].X - x);
                y += System.Math.Sign(path[i].Y - y);
                Assert.True(grid.IsWalkable((int)x, (int)y));
                passedGap |= x == 3 && y == 4;
            }
        }
        Assert.True(passedGap);
    }
}
