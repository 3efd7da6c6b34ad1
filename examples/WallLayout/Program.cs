using System;
using System.Linq;
using NexusRevitPlugin.Algorithms;

// Plays the plug-in's caller: a 12 m wall with four openings, each given as the range it blocks
// along the wall and the height of its centre.
const double wallLength = 12;
var openings = new[]
{
    (Start: 8.0, End: 9.2, CentreHeight: 1.5),
    (Start: 1.0, End: 2.0, CentreHeight: 1.5),
    (Start: 4.0, End: 5.0, CentreHeight: 1.05),
    (Start: 4.8, End: 6.0, CentreHeight: 1.5),
};

Console.WriteLine($"Free segments of a {wallLength} m wall:");
foreach (var (start, end) in GeometryAlgorithm.BuildFreeSegments(wallLength, openings.Select(o => (o.Start, o.End))))
    Console.WriteLine($"  {start:0.00} .. {end:0.00}");

var centres = openings.Select(o => new Point2D((o.Start + o.End) / 2, o.CentreHeight)).ToList();
Console.WriteLine("Numbering of the openings (number: opening index, centre):");
var order = NumberingAlgorithm.ComputeOrder(centres);
for (int n = 0; n < order.Length; n++)
    Console.WriteLine($"  {n + 1}: opening {order[n]} at ({centres[order[n]].X:0.00}, {centres[order[n]].Y:0.00})");
