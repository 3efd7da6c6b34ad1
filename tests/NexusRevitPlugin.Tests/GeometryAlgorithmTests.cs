/*
 * Pins down the wall-geometry helpers with small hand-checked cases. It covers the free stretches
 * left between blocked ranges, where two 2D segments meet, point tests against a tolerance, signed
 * distance along a wall, and two yes/no rules about gaps and neighbours of openings.
 */
using System.Collections.Generic;
using NexusRevitPlugin.Algorithms;
using Xunit;

namespace NexusRevitPlugin.Tests;

public class GeometryAlgorithmTests
{
    [Fact]
    public void BuildFreeSegments_MergesOverlappingBlocks()
    {
        // Blocks 2..4 and 3..6 overlap and act as one block 2..6, so only 0..2 and 6..10 stay
        // free.
        var free = GeometryAlgorithm.BuildFreeSegments(10, new[] { (2.0, 4.0), (3.0, 6.0) });

        Assert.Equal(new[] { (0.0, 2.0), (6.0, 10.0) }, free);
    }

    [Fact]
    public void BuildFreeSegments_ClipsDropsAndJoinsRanges()
    {
        // In the last case the input is unsorted: -2..1 is clipped to 0..1, 9..12 is clipped to
        // 9..10, and 2..4 and 4..6 join into 2..6, so the free segments come back sorted as 1..2
        // and 6..9.
        Assert.Equal(new[] { (0.0, 10.0) },
            GeometryAlgorithm.BuildFreeSegments(10, new (double, double)[0]));
        // Outside the wall, empty and inverted ranges block nothing.
        Assert.Equal(new[] { (0.0, 10.0) }, GeometryAlgorithm.BuildFreeSegments(10,
            new[] { (-5.0, -1.0), (12.0, 15.0), (3.0, 3.0), (6.0, 4.0) }));
        // Blocks over either end are clipped, and touching blocks leave no gap between them.
        Assert.Equal(new[] { (1.0, 2.0), (6.0, 9.0) }, GeometryAlgorithm.BuildFreeSegments(10,
            new[] { (-2.0, 1.0), (4.0, 6.0), (2.0, 4.0), (9.0, 12.0) }));
    }

    [Fact]
    public void SegmentIntersections2D_FindsCrossingAndOverlap()
    {
        Assert.Equal(new[] { new Point2D(1, 1) }, GeometryAlgorithm.SegmentIntersections2D(
            new(0, 0), new(2, 2), new(0, 2), new(2, 0), 1e-9));
        // Collinear segments 0..4 and 2..6 share 2..4, and the result holds the overlap's two
        // ends, (4, 0) before (2, 0).
        Assert.Equal(new[] { new Point2D(4, 0), new Point2D(2, 0) },
            GeometryAlgorithm.SegmentIntersections2D(
                new(0, 0), new(4, 0), new(2, 0), new(6, 0), 1e-9));
    }

    [Fact]
    public void SegmentIntersections2D_IsEmptyForParallelOrMissingSegments()
    {
        Assert.Empty(GeometryAlgorithm.SegmentIntersections2D(
            new(0, 0), new(4, 0), new(0, 1), new(4, 1), 1e-9));
        // The lines cross at (3, 3), beyond both segments.
        Assert.Empty(GeometryAlgorithm.SegmentIntersections2D(
            new(0, 0), new(1, 1), new(0, 6), new(1, 5), 1e-9));
    }

    [Fact]
    public void PointOnSegment2D_AndPointsCloseXY_UseTol()
    {
        Point2D a = new(0, 0), b = new(4, 0);

        Assert.True(GeometryAlgorithm.PointOnSegment2D(new(2, 0), a, b, 0.01));
        Assert.False(GeometryAlgorithm.PointOnSegment2D(new(2, 0.5), a, b, 0.01));
        Assert.False(GeometryAlgorithm.PointOnSegment2D(new(5, 0), a, b, 0.01));
        // Offsets of 0.003 and 0.004 stay inside the 0.01 tolerance, while 0.03 and 0.04 do not.
        Assert.True(GeometryAlgorithm.PointsCloseXY(new(1, 1), new(1.003, 1.004), 0.01));
        Assert.False(GeometryAlgorithm.PointsCloseXY(new(1, 1), new(1.03, 1.04), 0.01));
    }

    [Fact]
    public void Tolerance_IsAPlainDistanceWhateverTheSegmentLength()
    {
        // The same absolute limit of 0.001 admits a 0.0005 offset on a 10-long segment and rejects
        // a 0.005 offset on a 0.1-long one.
        Assert.True(GeometryAlgorithm.PointOnSegment2D(new(5, 0.0005), new(0, 0), new(10, 0), 0.001));
        Assert.False(GeometryAlgorithm.PointOnSegment2D(new(0.05, 0.005), new(0, 0), new(0.1, 0), 0.001));
        Assert.Empty(GeometryAlgorithm.SegmentIntersections2D(
            new(0, 0), new(0.1, 0), new(0, 0.005), new(0.1, 0.005), 0.001));

        // Lines y = 0.3x and y = 7000 - 7x/9 meet where x * 97/90 = 7000, so x = 630000/97 ≈
        // 6494.85 and y = 189000/97 ≈ 1948.45.
        var crossing = Assert.Single(GeometryAlgorithm.SegmentIntersections2D(
            new(0, 0), new(10000, 3000), new(0, 7000), new(9000, 0), 1e-9));
        Assert.Equal(630000.0 / 97, crossing.X, 6);
        Assert.Equal(189000.0 / 97, crossing.Y, 6);
    }

    [Fact]
    public void DistanceAlongWall_IsSignedProjection()
    {
        Point2D start = new(1, 1), dir = new(0, 1);

        // With start (1, 1) and direction (0, 1), (5, 4) gives (4, 3)·(0, 1) = 3, and the sideways
        // 4 is ignored; (1, -1) lies behind the start and gives -2.
        Assert.Equal(3, GeometryAlgorithm.GetDistanceAlongWall(new(5, 4), start, dir));
        Assert.Equal(-2, GeometryAlgorithm.GetDistanceAlongWall(new(1, -1), start, dir));
        Assert.Equal(-2, new Point2D(1, -1).DistanceAlong(start, dir));
    }

    [Fact]
    public void ShouldMergeGapBetweenOpenings_FollowsStiffenerAndBlockWidths()
    {
        // With widths 0.1 and 0.4, gaps of 0.15 and 0.5 merge, while gaps of 0.2 and 0.7 and gaps
        // of zero or less do not.
        Assert.True(GeometryAlgorithm.ShouldMergeGapBetweenOpenings(0.15, 0.1, 0.4, 1e-6));
        Assert.True(GeometryAlgorithm.ShouldMergeGapBetweenOpenings(0.5, 0.1, 0.4, 1e-6));
        Assert.False(GeometryAlgorithm.ShouldMergeGapBetweenOpenings(0.2, 0.1, 0.4, 1e-6));
        Assert.False(GeometryAlgorithm.ShouldMergeGapBetweenOpenings(0.7, 0.1, 0.4, 1e-6));
        Assert.False(GeometryAlgorithm.ShouldMergeGapBetweenOpenings(0, 0.1, 0.4, 1e-6));
        Assert.False(GeometryAlgorithm.ShouldMergeGapBetweenOpenings(-0.05, 0.1, 0.4, 1e-6));
    }

    [Fact]
    public void ShouldUseWallHeightForOpeningSide_LooksAtNearestNeighbours()
    {
        var none = new List<double>();

        // The entry 5 itself is not counted. With 4 and 6 both within 2, the answer is false, but
        // a left neighbour at 3, exactly 2 away, turns it true.
        Assert.False(GeometryAlgorithm.ShouldUseWallHeightForOpeningSide(5, new[] { 4.0, 5, 6 }, none, 2, 0.01));
        Assert.True(GeometryAlgorithm.ShouldUseWallHeightForOpeningSide(5, new[] { 3.0, 5, 6 }, none, 2, 0.01));
    }

    [Fact]
    public void ShouldUseWallHeightForOpeningSide_IgnoresSameGroupAndNeedsBothSides()
    {
        // 6 is in the second list and is skipped, so the nearest right neighbour is 8, 3 away, and
        // the result is true. With no neighbour left of 5, the result is also true.
        Assert.True(GeometryAlgorithm.ShouldUseWallHeightForOpeningSide(
            5, new[] { 4.0, 5, 6, 8 }, new[] { 6.0 }, 2, 0.01));
        Assert.True(GeometryAlgorithm.ShouldUseWallHeightForOpeningSide(
            5, new[] { 5.0, 6 }, new List<double>(), 2, 0.01));
    }
}
