/*
 * Checks the volume evaluator against a small text result file that the constructor writes,
 * calling it through one helper whose inputs sit in fields a test may change first. xUnit builds a
 * new instance for each test, so each test starts from the same file and defaults.
 */
using System;
using System.IO;
using System.Linq;
using Ans.Interop.Graphics;
using Melmedex.DataInterfaces;
using Melmedex.Study.Core.Common.Post;
using Melmedex.Study.Proxies.Mapdl.Evaluator.Interop;
using Xunit;

public class MapdlVolumeApiTests : IRegionCatalog
{
    public IntPtr Component => IntPtr.Zero;

    string results = "results.txt";
    ScopingRefData[] scoping = new ScopingRefData[0];
    double[] origin = { 0, 0, 0 }, basisX, basisY;

    public MapdlVolumeApiTests()
    {
        File.WriteAllLines(results, new[] { "1 TEMP 0 1 0 0 0 10", "1 TEMP 0 1 1 0 0 20", "1 TEMP 0 2 0 1 0 30",
            "1 TEMP 0 1 1.4 1.4 0 40", "1 TEMP 0 1 3 3 0 90", "2 TEMP 0 1 0 0 0 50",
            "1 U 0 1 0 0 0 1 -2 3", "1 U 0 1 1 0 0 -1 5 0", "1 S 2 1 0 0 0 7", "1 S 0 1 0 0 0 3" });
    }

    /// <summary>
    /// Returns one row per result: the component count, then the minima, then the maxima. For
    /// example, the TEMP result becomes {1, 10, 40}. Each name becomes a variable with id 7, and
    /// the box is 150 by 150 by 50 cm.
    /// </summary>
    double[][] MinMax(string fields = "TEMP", ResultDataType type = ResultDataType.NodeScoped, bool average = false) =>
        MapdlVolumeApi.CreateVolumeFromOneOrMoreResultOverBounds("volume.txt",
            fields.Split().Select(f => new MapdlVolumeApi.InVariableData(7, f, "Quantity", "unit", type, average, 1)).ToList(),
            results, scoping, 0, this, "cm", origin, new[] { 150.0, 150, 50 }, basisX, basisY, null)
        .Select(r => r.MinComponents.Concat(r.MaxComponents).Prepend(r.NumComponents).ToArray()).ToArray();

    [Fact]
    public void VoxelizesEachVariableOverTheBox()
    {
        var result = MinMax("TEMP U");

        Assert.Equal(new[] { 1.0, 10, 40 }, result[0]);
        // U has three components, so its two lines (1, -2, 3) and (-1, 5, 0) give minima -1, -2, 0
        // and maxima 1, 5, 3.
        Assert.Equal(new[] { 3.0, -1, -2, 0, 1, 5, 3 }, result[1]);
        var lines = File.ReadAllLines("volume.txt");
        Assert.Contains("# variable 7 U Quantity unit", lines);
        Assert.Equal(2 + 64, lines.Length);
    }

    [Fact]
    public void TakesTheSamplesInTheBox()
    {
        var s = Math.Sqrt(0.5);
        basisX = new[] { s, s, 0 };
        basisY = new[] { -s, s, 0 };
        // Turned 45 degrees, the sample at (1.4, 1.4) lies about 1.98 along the new x axis, past
        // the 150 cm edge, so 40 drops out and 30 becomes the maximum.
        Assert.Equal(new[] { 1.0, 10, 30 }, MinMax()[0]);
        origin = null;
        // With no origin, the value 90 at (3, 3, 0) is taken as well.
        Assert.Equal(new[] { 1.0, 10, 90 }, MinMax()[0]);
    }

    [Fact]
    public void TakesTheSamplesOfTheLocation()
    {
        // The two S lines differ only in their third field and value: averaging yields 3, and not
        // averaging yields 7.
        Assert.Equal(new[] { 1.0, 3, 3 }, MinMax("S", ResultDataType.AtIntegrationPoints, true)[0]);
        Assert.Equal(new[] { 1.0, 7, 7 }, MinMax("S", ResultDataType.AtIntegrationPoints)[0]);
        Assert.Throws<ArgumentOutOfRangeException>(() => MinMax("S", ResultDataType.NoneOrUnknown));
    }

    [Fact]
    public void TakesTheSamplesOfTheScopedBodies()
    {
        scoping = new[] { new ScopingRefData { _BodyId = 2 } };
        Assert.Equal(new[] { 1.0, 30, 30 }, MinMax()[0]);
    }

    [Fact]
    public void ReportsEvaluatorErrors()
    {
        var error = Assert.Throws<MapdlVolumeApi.MapdlEvaluatorException>(() => MinMax("TEMP SEQV"));
        Assert.Contains("'SEQV' in result set 1", error.Message);
        results = "missing.txt";
        error = Assert.Throws<MapdlVolumeApi.MapdlEvaluatorException>(() => MinMax());
        Assert.Contains("Cannot open result file 'missing.txt'", error.Message);
    }
}
