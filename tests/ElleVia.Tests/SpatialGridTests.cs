/*
 * Checks nearest and radius queries on a spatial grid, including an item at a negative x, a query
 * that finds nothing, and Clear.
 */
using ElleVia.DSA;

namespace ElleVia.Tests;

public class SpatialGridTests
{
    [Fact]
    public void Finds_nearest_and_all_within_radius_across_cells()
    {
        var grid = new SpatialGrid<string>(0, 0, 100, 100, 10, 0);
        grid.Insert("near", 12, 12);
        grid.Insert("mid", 25, 10);
        grid.Insert("far", 90, 90);
        grid.Insert("outside", -50, 5);

        var (found, item, distance) = grid.FindNearest(10, 10, 20);
        Assert.True(found);
        Assert.Equal("near", item);
        // near sits at (12, 12), so its distance from (10, 10) is the square root of 2² + 2² = 8,
        // about 2.83.
        Assert.Equal(MathF.Sqrt(8), distance, 3);

        var within = new List<string>();
        grid.QueryRadius(10, 10, 16, within);
        Assert.Equal(["mid", "near"], within.Order());

        Assert.Equal("outside", grid.FindNearest(-45, 5, 6).item);
        Assert.False(grid.FindNearest(60, 60, 5).found);

        grid.Clear();
        Assert.False(grid.FindNearest(12, 12, 5).found);
    }
}
