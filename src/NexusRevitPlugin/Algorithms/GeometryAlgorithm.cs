/*
 * Static 2D helpers for wall layout. BuildFreeSegments turns blocked ranges along a wall into the
 * free intervals between them. PointOnSegment2D and SegmentIntersections2D test points and
 * crossings within a distance tolerance, and two rule methods decide gap merging between openings
 * and use of wall height. SegmentIntersections2D relies on PointOnSegment2D for range checks and
 * on PointsCloseXY to drop duplicates, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NexusRevitPlugin.Algorithms;

public static class GeometryAlgorithm
{
    public static List<(double Start, double End)> BuildFreeSegments(
        double wallLength, IEnumerable<(double Start, double End)> blockedRanges)
    {
        // Each range is clipped to 0..wallLength and dropped if nothing remains, so on a 10-long
        // wall (-2, 1) becomes (0, 1) and (12, 15) disappears; sorting by start lets the merge
        // below scan once.
        var sorted = blockedRanges
            .Select(r => (Start: Math.Max(0, r.Start), End: Math.Min(wallLength, r.End)))
            .Where(r => r.End > r.Start)
            .OrderBy(r => r.Start)
            .ToList();

        if (sorted.Count == 0)
            return new List<(double, double)> { (0, wallLength) };

        var merged = new List<(double Start, double End)>();
        double curS = sorted[0].Start, curE = sorted[0].End;

        for (int i = 1; i < sorted.Count; i++)
        {
            // A range starting at or before the current end joins the run, so touching ranges
            // merge too: (1,3), (2,5), (6,7) give (1,5) and (6,7).
            if (sorted[i].Start <= curE)
                curE = Math.Max(curE, sorted[i].End);
            else
            {
                merged.Add((curS, curE));
                curS = sorted[i].Start;
                curE = sorted[i].End;
            }
        }
        merged.Add((curS, curE));

        var segments = new List<(double Start, double End)>();
        double cursor = 0;
        // Free parts are the gaps between merged runs; on a 10-long wall the runs above yield
        // (0,1) and (5,6), and the tail check adds (7,10).
        foreach (var (Start, End) in merged)
        {
            if (Start > cursor)
                segments.Add((cursor, Start));
            cursor = Math.Max(cursor, End);
        }

        if (cursor < wallLength)
            segments.Add((cursor, wallLength));

        return segments;
    }

    public static bool PointsCloseXY(Point2D p1, Point2D p2, double tol) =>
        p1.DistanceTo(p2) <= tol;

    public static bool PointOnSegment2D(Point2D pt, Point2D a, Point2D b, double tol)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double len = a.DistanceTo(b);

        // Both products are divided by the segment length, so tol is a plain distance.
        double cross = ((pt.X - a.X) * dy - (pt.Y - a.Y) * dx) / len;
        if (Math.Abs(cross) > tol) return false;

        // dot is the signed distance of pt's projection from a along the segment, so a point
        // slightly before a is still accepted within tol.
        double dot = ((pt.X - a.X) * dx + (pt.Y - a.Y) * dy) / len;
        if (dot < -tol) return false;

        // A position along the segment greater than len means pt projects beyond b.
        return dot - len <= tol;
    }

    public static List<Point2D> SegmentIntersections2D(
        Point2D a1, Point2D a2, Point2D b1, Point2D b2, double tol)
    {
        var results = new List<Point2D>();
        double x1 = a1.X, y1 = a1.Y;
        double x2 = a2.X, y2 = a2.Y;
        double x3 = b1.X, y3 = b1.Y;
        double x4 = b2.X, y4 = b2.Y;

        // A denominator near zero means the segments are parallel or collinear, where the crossing
        // formula below cannot be used.
        double denom = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);

        if (Math.Abs(denom) > 1e-9)
        {
            // The x and y of the point where the two infinite lines cross.
            double px = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / denom;
            double py = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / denom;

            var pt = new Point2D(px, py);
            if (PointOnSegment2D(pt, a1, a2, tol) && PointOnSegment2D(pt, b1, b2, tol))
                results.Add(pt);
        }
        else
        {
            // For parallel segments, an endpoint is kept if it lies on both segments, which yields
            // the ends of a collinear overlap; near-equal points are kept once.
            foreach (var p in new Point2D[] { a1, a2, b1, b2 })
            {
                if (PointOnSegment2D(p, a1, a2, tol) && PointOnSegment2D(p, b1, b2, tol)
                    && !results.Any(r => PointsCloseXY(p, r, tol)))
                {
                    results.Add(p);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// A dot product: it is a distance along the wall only when wallDir has length 1.
    /// </summary>
    public static double GetDistanceAlongWall(Point2D point, Point2D wallStart, Point2D wallDir) =>
        (point.X - wallStart.X) * wallDir.X + (point.Y - wallStart.Y) * wallDir.Y;

    public static bool ShouldMergeGapBetweenOpenings(
        double clearGap, double stiffenerWidth, double blockWidth, double tol)
    {
        if (clearGap <= 0)
            return false;

        // With stiffenerWidth 2, blockWidth 4 and tol 0.01, fullGap is 4 and spacedGap 8: gaps of
        // 3 or 6 merge, gaps of 4 or 8 do not, and a gap of 0 or less never merges.
        double fullGap = stiffenerWidth * 2;
        double spacedGap = fullGap + blockWidth;

        if (clearGap < fullGap - tol)
            return true;

        if (Math.Abs(clearGap - fullGap) <= tol)
            return false;

        if (clearGap < spacedGap - tol)
            return true;

        return false;
    }

    public static bool ShouldUseWallHeightForOpeningSide(
        double targetDist, IEnumerable<double> allDists,
        IEnumerable<double> sameGroupDists, double spacing, double spacingTol)
    {
        double? closestLeft = null, closestRight = null;
        var uniqueSameGroup = new HashSet<double>(sameGroupDists);

        foreach (var other in allDists)
        {
            // Values equal to targetDist or found in sameGroupDists are skipped, so only the
            // nearest other value on each side is kept.
            if (Math.Abs(other - targetDist) <= 1e-9) continue;
            if (uniqueSameGroup.Contains(other) && Math.Abs(other - targetDist) > 1e-9)
                continue;

            double d = other - targetDist;
            if (d < 0)
            {
                double v = Math.Abs(d);
                if (closestLeft == null || v < closestLeft) closestLeft = v;
            }
            else
            {
                if (closestRight == null || d < closestRight) closestRight = d;
            }
        }

        // With no neighbour on a side the answer is true; for spacing 10 and spacingTol 0.5,
        // neighbours 4 and 9.6 away give true because 9.6 reaches 9.5.
        if (closestLeft == null || closestRight == null)
            return true;

        return closestLeft >= (spacing - spacingTol) ||
               closestRight >= (spacing - spacingTol);
    }
}
