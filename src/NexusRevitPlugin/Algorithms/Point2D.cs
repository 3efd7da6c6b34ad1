/*
 * Immutable 2D point giving Euclidean distance and a dot-product position along a direction from
 * an origin.
 */
using System;

namespace NexusRevitPlugin.Algorithms;

public readonly record struct Point2D(double X, double Y)
{
    public double DistanceTo(Point2D other)
    {
        double dx = X - other.X, dy = Y - other.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    public double DistanceAlong(Point2D origin, Point2D direction) =>
        (X - origin.X) * direction.X + (Y - origin.Y) * direction.Y;
}
