/*
 * Checks the placement grid of the startup castle described below, without a server or game run:
 * each test loads the startup reply straight into StaticData and rebuilds the grid. CollisionCheck
 * is tried on free cells, cells for sale, out-of-range squares, occupied squares and the defense
 * and offense areas. FindFreeSpace is tried for a size that cannot fit and for a single offense
 * cell.
 */
using UnityEngine;
using Xunit;

// The startup castle: territory cells 0..4 free, column and row 5 for sale (squares 15..17), the
// defense strip from square 18; town hall 4x4 at (0,0), farm 3x3 at (5,0), barracks 3x3 at (8,0),
// walls at (18,0..2), defense unit at (20,2), offense units at (2,0) and (4,0).
public class IsometricTests
{
    /// <summary>
    /// xUnit builds a new instance for each case, so every case starts from a freshly loaded castle
    /// and grid.
    /// </summary>
    public IsometricTests()
    {
        EngineFixture.LoadStartup();
        Isometric.RebuildGrid();
    }

    [Theory]
    [InlineData(-1, 0, 1, 1, false, false, -1, true)]
    [InlineData(20, 0, 1, 1, false, false, -1, true)]
    [InlineData(1, 1, 1, 1, false, false, -1, true)]
    [InlineData(1, 1, 1, 1, false, false, 1001, false)]
    [InlineData(15, 0, 1, 1, false, false, -1, true)]
    [InlineData(4, 0, 1, 1, false, false, -1, false)]
    [InlineData(0, 0, 1, 1, true, false, -1, true)]
    [InlineData(17, 17, 2, 2, true, false, -1, true)]
    [InlineData(18, 1, 1, 1, true, false, -1, true)]
    [InlineData(20, 2, 1, 1, true, false, -1, true)]
    [InlineData(20, 2, 1, 1, true, false, 203, false)]
    [InlineData(18, 1, 1, 1, true, false, 1021, false)]
    [InlineData(0, 18, 1, 1, true, false, -1, false)]
    [InlineData(29, 0, 2, 1, false, true, -1, true)]
    [InlineData(2, 0, 1, 1, false, true, -1, true)]
    [InlineData(2, 0, 1, 1, false, true, 201, false)]
    [InlineData(20, 2, 1, 1, false, true, -1, false)]
    public void CollisionCheck(int x, int y, int width, int height, bool isDefense, bool isOffense, int skipDbId, bool taken)
    {
        // The second-to-last argument names a database id whose own footprint is ignored. For
        // example, (1,1) lies inside the town hall and counts as taken, but passing 1001 lets the
        // square count as free.
        Assert.Equal(taken, Isometric.CollisionCheck(new Vector2(x, y), width, height, isDefense, isOffense, skipDbId));
    }

    [Theory]
    [InlineData(20, 20, false, false, false, -1, -1)]
    [InlineData(1, 1, false, true, false, 0, 0)]
    public void FindFreeSpace(int width, int height, bool isDefense, bool isOffense, bool isTutorial, int x, int y)
    {
        // A 20x20 block fits nowhere and gives (-1,-1), while a single offense cell is found at
        // (0,0).
        Assert.Equal(new Vector2(x, y), Isometric.FindFreeSpace(width, height, isDefense, isOffense, isTutorial));
    }
}
