/*
 * Checks the steps that number openings, each on small point sets whose best open paths can be
 * worked by hand. The steps are the neighbour graph and its components, exact or greedy-plus-2-opt
 * ordering, stitching components end to end, and ComputeOrder as a whole.
 */
using System.Collections.Generic;
using System.Linq;
using NexusRevitPlugin.Algorithms;
using Xunit;

namespace NexusRevitPlugin.Tests;

public class NumberingAlgorithmTests
{
    /// <summary>
    /// Puts each x at y = 0, so path lengths are sums of x differences.
    /// </summary>
    private static List<Point2D> OnXAxis(params double[] xs) => xs.Select(x => new Point2D(x, 0)).ToList();

    [Fact]
    public void ComputeOrder_NumbersTwoRowsRowByRow()
    {
        var positions = new List<Point2D>
        {
            new(3, 10), new(0, 0), new(5, 10), new(2, 0), new(0, 10), new(5, 0),
            new(1, 10), new(4, 0), new(2, 10), new(1, 0), new(4, 10), new(3, 0),
        };

        // Mapping indices back to points reads as a walk along the y = 10 row left to right, then
        // along the y = 0 row right to left, turning at x = 5.
        var walked = NumberingAlgorithm.ComputeOrder(positions).Select(i => positions[i]);

        Assert.Equal(new Point2D[]
        {
            new(0, 10), new(1, 10), new(2, 10), new(3, 10), new(4, 10), new(5, 10),
            new(5, 0), new(4, 0), new(3, 0), new(2, 0), new(1, 0), new(0, 0),
        }, walked);
    }

    [Fact]
    public void ComputeOrder_HandlesNoPointAndOnePoint()
    {
        Assert.Empty(NumberingAlgorithm.ComputeOrder(new List<Point2D>()));
        Assert.Equal(new[] { 0 }, NumberingAlgorithm.ComputeOrder(new List<Point2D> { new(7, 7) }));
    }

    [Fact]
    public void BuildGraph_KeepsFarClustersApart()
    {
        // The pair's second-nearest points lie in the trio, but no edge forms unless both sides agree.
        var positions = new List<Point2D> { new(0, 0), new(50, 50), new(1, 0), new(51, 50), new(0, 2) };

        // The trio 0, 2, 4 lies near the origin and the pair 1, 3 lies near (50, 50). Each
        // component is listed in ascending index order.
        var components = NumberingAlgorithm.FindComponents(
            positions.Count, NumberingAlgorithm.BuildGraph(positions, 2));

        Assert.Equal(new List<List<int>> { new() { 0, 2, 4 }, new() { 1, 3 } }, components);
    }

    /// <summary>
    /// The five x values 3, 1, 4, 2, 0 are walked 0..4, and the ten are walked from x = 9 down to x
    /// = 0.
    /// </summary>
    [Fact]
    public void BuildOptimalOrdering_WalksALineEndToEnd()
    {
        // Five points take the exact search, which ends the path at the lower index of its two ends.
        Assert.Equal(new[] { 4, 1, 3, 0, 2 },
            NumberingAlgorithm.BuildOptimalOrdering(OnXAxis(3, 1, 4, 2, 0)));
        // Ten points take greedy + 2-opt, which keeps the first start that reaches the shortest path.
        Assert.Equal(new[] { 0, 5, 9, 1, 3, 7, 2, 8, 4, 6 },
            NumberingAlgorithm.BuildOptimalOrdering(OnXAxis(9, 6, 3, 5, 1, 8, 0, 4, 2, 7)));
    }

    [Fact]
    public void DpHamiltonianPath_IsAsShortAsEveryOrder()
    {
        var positions = new List<Point2D> { new(0, 0), new(3, 1), new(1, 4), new(5, 5), new(2, 2), new(6, 0) };

        // Brute force over all 720 orders of the six points gives the true shortest open path.
        var bestOfAll = Permutations(Enumerable.Range(0, positions.Count).ToList())
            .Min(p => NumberingAlgorithm.PathCost(positions, p));
        var path = NumberingAlgorithm.DpHamiltonianPath(positions);

        Assert.Equal(Enumerable.Range(0, positions.Count), path.OrderBy(i => i));
        Assert.Equal(bestOfAll, NumberingAlgorithm.PathCost(positions, path), 9);
    }

    /// <summary>
    /// Each item is removed by value, so the items must be distinct.
    /// </summary>
    private static IEnumerable<List<int>> Permutations(List<int> items) =>
        items.Count <= 1
            ? new[] { items }
            : items.SelectMany(x => Permutations(items.Where(y => y != x).ToList())
                .Select(rest => new List<int> { x }.Concat(rest).ToList()));

    [Fact]
    public void TwoOptImprove_UntanglesACrossing()
    {
        var positions = new List<Point2D> { new(0, 0), new(1, 1), new(1, 0), new(0, 1) };

        // Path 0-1-2-3 crosses itself and runs √2 + 1 + √2 ≈ 3.83. Reversing the middle pair gives
        // 0-2-1-3 with length 3.
        Assert.Equal(new[] { 0, 2, 1, 3 },
            NumberingAlgorithm.TwoOptImprove(positions, new List<int> { 0, 1, 2, 3 }));
    }

    [Fact]
    public void GreedyOrder_KeepsLowestIndexOnATie()
    {
        // From x = 0, indices 1 and 2 are both 1 away.
        Assert.Equal(new[] { 0, 1, 2 }, NumberingAlgorithm.GreedyOrder(OnXAxis(0, 1, -1), 0));
    }

    // Points: 0 (0,0), 1 (1,0), 2 (2,0), 3 (3,0), 4 (1.5,0.5), 5 (5,5).
    [Theory]
    [InlineData(new[] { 0, 1 }, new[] { 2, 3 }, new[] { 0, 1, 2, 3 })]
    [InlineData(new[] { 0, 1 }, new[] { 3, 2 }, new[] { 0, 1, 2, 3 })]
    [InlineData(new[] { 1, 0 }, new[] { 4, 5 }, new[] { 0, 1, 4, 5 })]
    [InlineData(new[] { 1, 0 }, new[] { 5, 4 }, new[] { 0, 1, 4, 5 })]
    public void StitchComponents_JoinsNearestEnds(int[] first, int[] second, int[] expected)
    {
        // Components are flipped so that their nearest ends meet. Point 1 is about 0.71 from point
        // 4, against about 1.58 for point 0. The list holds the second component first, yet each
        // expected result starts at point 0.
        var positions = new List<Point2D> { new(0, 0), new(1, 0), new(2, 0), new(3, 0), new(1.5, 0.5), new(5, 5) };

        var stitched = NumberingAlgorithm.StitchComponents(
            positions, new List<List<int>> { second.ToList(), first.ToList() });

        Assert.Equal(expected, stitched);
    }

    [Fact]
    public void PathCost_IsTheOpenLength()
    {
        // x = 0, 4, 1 gives 4 + 3 = 7, with no leg back to the start.
        Assert.Equal(7, NumberingAlgorithm.PathCost(OnXAxis(0, 4, 1), new List<int> { 0, 1, 2 }));
    }
}
