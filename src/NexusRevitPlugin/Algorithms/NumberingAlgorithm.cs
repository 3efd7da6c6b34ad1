/*
 * Produces a visiting order for a set of points, returned as original indices. ComputeOrder links
 * each point to its mutual k nearest neighbours and splits that graph into connected components.
 * It orders each component alone, by exact search for up to 8 points or else the best of several
 * greedy runs refined by 2-opt. It then joins the components end to end and runs 2-opt once more
 * on the joined path, with no state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NexusRevitPlugin.Algorithms;

public static class NumberingAlgorithm
{
    /// <summary>
    /// Orders positions into spatially coherent sequences within each connected component.
    /// </summary>
    /// <returns>result[i] = original index, in spatial order.</returns>
    public static int[] ComputeOrder(IReadOnlyList<Point2D> positions, int k = 5)
    {
        if (positions.Count == 0) return Array.Empty<int>();
        if (positions.Count == 1) return new[] { 0 };

        var neighbors  = BuildGraph(positions, k);
        var components = FindComponents(positions.Count, neighbors);

        var orderedComponents = new List<List<int>>(components.Count);
        foreach (var comp in components)
        {
            // Each component is ordered on its own points, so localOrder holds positions within
            // comp, and comp[li] maps them back to global indices.
            var localOrder = BuildOptimalOrdering(comp.Select(gi => positions[gi]).ToList());
            orderedComponents.Add(localOrder.Select(li => comp[li]).ToList());
        }

        var globalOrder = StitchComponents(positions, orderedComponents);
        // This pass over the joined path can also move points across component boundaries.
        globalOrder     = TwoOptImprove(positions, globalOrder);

        return globalOrder.ToArray();
    }

    /// <summary>
    /// Each point picks its k nearest others, and an edge is kept only when the choice is mutual:
    /// with k = 1, if A's nearest is B but B's nearest is C, A and B stay unlinked. Kept edges
    /// carry their distance and appear in both points' lists.
    /// </summary>
    public static List<List<(int Neighbor, double Dist)>> BuildGraph(
        IReadOnlyList<Point2D> positions, int k)
    {
        int n     = positions.Count;
        var adjSet = new HashSet<int>[n];
        for (int i = 0; i < n; i++) adjSet[i] = new HashSet<int>();

        for (int i = 0; i < n; i++)
        {
            var dists = new List<(double D, int J)>(n - 1);
            for (int j = 0; j < n; j++)
            {
                if (j != i) dists.Add((positions[i].DistanceTo(positions[j]), j));
            }
            dists.Sort((a, b) => a.D.CompareTo(b.D));

            for (int idx = 0; idx < Math.Min(k, dists.Count); idx++)
                adjSet[i].Add(dists[idx].J);
        }

        var result = new List<List<(int, double)>>(n);
        for (int i = 0; i < n; i++) result.Add(new List<(int, double)>());

        for (int i = 0; i < n; i++)
        {
            foreach (int j in adjSet[i])
            {
                // j > i adds each mutual pair once, to both ends.
                if (j > i && adjSet[j].Contains(i))
                {
                    double dist = positions[i].DistanceTo(positions[j]);
                    result[i].Add((j, dist));
                    result[j].Add((i, dist));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Breadth-first search from each unvisited index in ascending order, so each component lists
    /// its lowest index first, followed by the rest in BFS order.
    /// </summary>
    public static List<List<int>> FindComponents(
        int n, List<List<(int Neighbor, double Dist)>> neighbors)
    {
        var visited     = new bool[n];
        var components  = new List<List<int>>();

        for (int start = 0; start < n; start++)
        {
            if (visited[start]) continue;
            var comp = new List<int>();
            var queue = new Queue<int>();
            queue.Enqueue(start);
            visited[start] = true;

            while (queue.Count > 0)
            {
                int idx = queue.Dequeue();
                comp.Add(idx);
                foreach (var (neighbor, _) in neighbors[idx])
                {
                    if (!visited[neighbor])
                    {
                        visited[neighbor] = true;
                        queue.Enqueue(neighbor);
                    }
                }
            }

            components.Add(comp);
        }

        return components;
    }

    public static List<int> BuildOptimalOrdering(IReadOnlyList<Point2D> positions)
    {
        if (positions.Count <= 1)
            return positions.Count == 1 ? new List<int> { 0 } : new List<int>();

        // Up to 8 points, the exact search needs at most 256 subsets times 8 endpoints.
        if (positions.Count <= 8)
            return DpHamiltonianPath(positions);

        List<int>? best = null;
        double bestCost  = double.MaxValue;

        // Greedy starts are tried only from the first eight indices, each refined by 2-opt, and
        // the cheapest path wins.
        int trials = Math.Min(positions.Count, 8);
        for (int start = 0; start < trials; start++)
        {
            var order = GreedyOrder(positions, start);
            order     = TwoOptImprove(positions, order);
            double cost = PathCost(positions, order);

            if (cost < bestCost)
            {
                bestCost = cost;
                best     = order;
            }
        }

        return best ?? GreedyOrder(positions, 0);
    }

    /// <summary>
    /// Exact shortest open path through all points: dist[mask, i] is the cheapest path visiting
    /// exactly the points in mask and ending at i, and prev[mask, i] is the point before i on it.
    /// Memory grows as 2^n times n, and BuildOptimalOrdering only calls it for up to 8 points.
    /// </summary>
    public static List<int> DpHamiltonianPath(IReadOnlyList<Point2D> positions)
    {
        int n = positions.Count;
        int m = 1 << n;

        var dist = new double[m, n];
        var prev = new int[m, n];

        for (int mask = 0; mask < m; mask++)
        {
            for (int i = 0; i < n; i++)
            {
                dist[mask, i] = double.MaxValue / 2;
                prev[mask, i] = -1;
            }
        }

        // Every point may start a path, at cost 0.
        for (int i = 0; i < n; i++)
            dist[1 << i, i] = 0;

        // Adding a point always gives a larger mask, so ascending masks finish each state before
        // it is extended.
        for (int mask = 1; mask < m; mask++)
        {
            for (int u = 0; u < n; u++)
            {
                if ((mask & (1 << u)) == 0 || dist[mask, u] >= double.MaxValue / 2)
                    continue;

                for (int v = 0; v < n; v++)
                {
                    if ((mask & (1 << v)) != 0) continue;

                    int newMask = mask | (1 << v);
                    double newCost = dist[mask, u] + positions[u].DistanceTo(positions[v]);
                    if (newCost < dist[newMask, v])
                    {
                        dist[newMask, v] = newCost;
                        prev[newMask, v] = u;
                    }
                }
            }
        }

        // The end with the cheapest full-mask path wins; ties keep the lower index.
        int bestEnd = 0;
        for (int i = 1; i < n; i++)
        {
            if (dist[m - 1, i] < dist[m - 1, bestEnd])
                bestEnd = i;
        }

        var result  = new List<int>(n);
        int curr    = bestEnd;
        int currMask = m - 1;
        // Walking prev back and clearing each visited bit rebuilds the path from end to start; the
        // start point has prev -1, which stops the walk.
        while (curr != -1)
        {
            result.Add(curr);
            int tmp = prev[currMask, curr];
            currMask ^= (1 << curr);
            curr = tmp;
        }

        result.Reverse();
        return result;
    }

    /// <summary>
    /// Nearest-neighbour chain from startIdx; strict &lt; sends ties to the lower index.
    /// </summary>
    public static List<int> GreedyOrder(IReadOnlyList<Point2D> positions, int startIdx)
    {
        int n       = positions.Count;
        var visited = new bool[n];
        var order   = new List<int>(n) { startIdx };
        visited[startIdx] = true;

        while (order.Count < n)
        {
            int curr     = order[order.Count - 1];
            double best  = double.MaxValue;
            int bestIdx  = -1;

            for (int i = 0; i < n; i++)
            {
                if (visited[i]) continue;
                double d = positions[curr].DistanceTo(positions[i]);
                if (d < best) { best = d; bestIdx = i; }
            }

            if (bestIdx < 0) break;
            visited[bestIdx] = true;
            order.Add(bestIdx);
        }

        return order;
    }

    /// <summary>
    /// Open-path 2-opt done in place on order: replacing edges (i,i+1) and (j,j+1) with (i,j) and
    /// (i+1,j+1) equals reversing positions i+1..j. The first and last entries never move, and
    /// passes repeat until none shortens the path.
    /// </summary>
    public static List<int> TwoOptImprove(IReadOnlyList<Point2D> positions, List<int> order)
    {
        if (order.Count < 4) return order;

        bool improved = true;
        while (improved)
        {
            improved = false;

            for (int i = 0; i < order.Count - 2; i++)
            {
                for (int j = i + 2; j < order.Count; j++)
                {
                    if (j == order.Count - 1) continue;

                    double before = positions[order[i]].DistanceTo(positions[order[i + 1]])
                                  + positions[order[j]].DistanceTo(positions[order[j + 1]]);
                    double after  = positions[order[i]].DistanceTo(positions[order[j]])
                                  + positions[order[i + 1]].DistanceTo(positions[order[j + 1]]);

                    // The 1e-9 margin stops swaps that gain only rounding noise from looping
                    // forever.
                    if (after < before - 1e-9)
                    {
                        order.Reverse(i + 1, j - i);
                        improved = true;
                    }
                }
            }
        }

        return order;
    }

    /// <summary>
    /// Components are taken in order of their first point's X, and each is attached at whichever
    /// pair of ends is closest, reversing the joined result, the component or both. With one
    /// component, that list itself is returned.
    /// </summary>
    public static List<int> StitchComponents(
        IReadOnlyList<Point2D> positions, List<List<int>> orderedComponents)
    {
        if (orderedComponents.Count == 0) return new List<int>();
        if (orderedComponents.Count == 1) return orderedComponents[0];

        var remaining = orderedComponents
            .OrderBy(c => positions[c[0]].X)
            .ToList();

        var result = new List<int>(remaining[0]);

        for (int ci = 1; ci < remaining.Count; ci++)
        {
            var comp     = remaining[ci];
            int resHead  = result[0], resTail = result[result.Count - 1];
            int compHead = comp[0],  compTail = comp[comp.Count - 1];

            double dResTailCompHead = positions[resTail].DistanceTo(positions[compHead]);
            double dResTailCompTail = positions[resTail].DistanceTo(positions[compTail]);
            double dResHeadCompHead = positions[resHead].DistanceTo(positions[compHead]);
            double dResHeadCompTail = positions[resHead].DistanceTo(positions[compTail]);

            double min4 = Math.Min(
                Math.Min(dResTailCompHead, dResTailCompTail),
                Math.Min(dResHeadCompHead, dResHeadCompTail));

            // Exact ties among the four distances go to the first match, so tail-to-head is
            // preferred.
            if (min4 == dResTailCompHead)
                result.AddRange(comp);
            else if (min4 == dResTailCompTail)
            {
                var rev = new List<int>(comp);
                rev.Reverse();
                result.AddRange(rev);
            }
            else if (min4 == dResHeadCompHead)
            {
                result.Reverse();
                result.AddRange(comp);
            }
            else
            {
                result.Reverse();
                var rev = new List<int>(comp);
                rev.Reverse();
                result.AddRange(rev);
            }
        }

        return result;
    }

    /// <summary>
    /// Sum of consecutive distances along an open path; 0 for fewer than two entries.
    /// </summary>
    public static double PathCost(IReadOnlyList<Point2D> positions, List<int> order)
    {
        double cost = 0;
        for (int i = 0; i < order.Count - 1; i++)
            cost += positions[order[i]].DistanceTo(positions[order[i + 1]]);
        return cost;
    }
}
