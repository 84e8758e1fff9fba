/*
 * Runs the volume evaluator from the command line for node-scoped temperature and displacement,
 * neither averaged, and prints each returned volume's component count with its per-component
 * minima and maxima.
 */
using System;
using Ans.Interop.Graphics;
using Melmedex.DataInterfaces;
using Melmedex.Study.Core.Common.Post;
using Melmedex.Study.Proxies.Mapdl.Evaluator.Interop;

class Program : IRegionCatalog
{
    public IntPtr Component => IntPtr.Zero;

    static void Main(string[] args)
    {
        var variables = new[]
        {
            new MapdlVolumeApi.InVariableData(1, "TEMP", "Temperature", "C", ResultDataType.NodeScoped, false, 1),
            new MapdlVolumeApi.InVariableData(2, "U", "Displacement", "m", ResultDataType.NodeScoped, false, 1)
        };
        // args[0] goes where the tests pass the result file and args[1] where they pass the output
        // volume file, so two arguments are required.
        var results = MapdlVolumeApi.CreateVolumeFromOneOrMoreResultOverBounds(args[1], variables, args[0],
            new ScopingRefData[0], 0, new Program(), "mm", new[] { 50.0, 50, 50 }, new[] { 50.0, 50, 50 }, null, null, null);
        foreach (var result in results)
            Console.WriteLine($"{result.NumComponents} component(s), min {string.Join(" ", result.MinComponents)}, max {string.Join(" ", result.MaxComponents)}");
    }
}
