/*
 * Declares the native component handle a region catalog exposes.
 */
using System;

namespace Melmedex.DataInterfaces
{
    public interface IRegionCatalog
    {
        IntPtr Component { get; }
    }
}
