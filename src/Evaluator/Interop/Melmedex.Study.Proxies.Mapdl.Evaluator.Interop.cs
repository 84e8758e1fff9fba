/*
 * Turns one or more result variables, read from a result file, into a volume export over an
 * optional oriented bounding box, through one native call. The public entry point flattens the
 * variable descriptions, the scoping references and the bounds into parallel native lists, then
 * calls the external function. It then wraps the returned per-variable component counts and
 * min/max lists into OutVariableData. Error strings returned by the native side are checked only
 * after the results are built, so any error throws and those results are lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ans.ComponentSystem;
using Ans.ComponentSystem.Interop;
using Melmedex.DataInterfaces;
using Melmedex.Study.Core.Common.Post;

namespace Melmedex.Study.Proxies.Mapdl.Evaluator.Interop
{
    public class MapdlVolumeApi
    {
        /// <summary>
        /// Native entry point. Every input list is passed through its Component interface, and the
        /// per-variable input lists are parallel, so index i in each refers to the same variable.
        /// The four out lists return the per-variable counts, the per-variable min and max lists,
        /// and error strings.
        /// </summary>
        [DllImport("Melmedex.Study.Proxies.Mapdl.Exploration.Evaluator.dll", EntryPoint = "CreateVolumeFromOneOrMoreResult", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxelizeOneOrMoreResult_External(
            [MarshalAs(UnmanagedType.BStr)] string exportToFileName,
            [MarshalAs(UnmanagedType.Interface)] IListCpp packedBoundingBoxOriginHalfExtentBasisXYZ,
            [MarshalAs(UnmanagedType.BStr)] string packedBoundsLengthUnit,
            [MarshalAs(UnmanagedType.Interface)] IListCpp ids,
            [MarshalAs(UnmanagedType.Interface)] IListCpp variables,
            [MarshalAs(UnmanagedType.Interface)] IListCpp quantities,
            [MarshalAs(UnmanagedType.Interface)] IListCpp units,
            [MarshalAs(UnmanagedType.Interface)] IListCpp resultSets,
            [MarshalAs(UnmanagedType.Interface)] IListCpp resultDataTypes,
            [MarshalAs(UnmanagedType.Interface)] IListCpp useNodalAverages,
            [MarshalAs(UnmanagedType.BStr)] string resultFileName,
            [MarshalAs(UnmanagedType.Interface)] IListCpp scopingRefData,
            int unitSystem,
            IntPtr regionCatalog,
            [MarshalAs(UnmanagedType.Interface)] out IListCpp numComponents,
            [MarshalAs(UnmanagedType.Interface)] out IListCpp minComponentsLists,
            [MarshalAs(UnmanagedType.Interface)] out IListCpp maxComponentsLists,
            [MarshalAs(UnmanagedType.Interface)] out IListCpp errors
            );

        /// <summary>
        /// Produces a flat list of 15 doubles in this order: origin xyz, half-extent xyz, then
        /// basis X, Y and Z. If the origin or the half-extent is null, the list is empty. Only the
        /// first three elements of each input are read, so a shorter list throws.
        /// </summary>
        private static ListCpp<double> PackBoundsIntoListCpp(IList<double> boundsOrigin, IList<double> boundsHalfExtent,
            IList<double> boundsBasisX, IList<double> boundsBasisY, IList<double> boundsBasisZ)
        {
            var packed = new ListCpp<double>();
            if (boundsOrigin != null && boundsHalfExtent != null)
            {
                packed.Add(boundsOrigin[0]);
                packed.Add(boundsOrigin[1]);
                packed.Add(boundsOrigin[2]);
                packed.Add(boundsHalfExtent[0]);
                packed.Add(boundsHalfExtent[1]);
                packed.Add(boundsHalfExtent[2]);
                if (boundsBasisX != null)
                {
                    packed.Add(boundsBasisX[0]);
                    packed.Add(boundsBasisX[1]);
                    packed.Add(boundsBasisX[2]);
                }
                else
                {
                    // A missing axis falls back to its unit vector, so a null X with given Y and Z
                    // yields an X of (1, 0, 0).
                    packed.Add(1.0);
                    packed.Add(0.0);
                    packed.Add(0.0);
                }
                if (boundsBasisY != null)
                {
                    packed.Add(boundsBasisY[0]);
                    packed.Add(boundsBasisY[1]);
                    packed.Add(boundsBasisY[2]);
                }
                else
                {
                    packed.Add(0.0);
                    packed.Add(1.0);
                    packed.Add(0.0);
                }
                if (boundsBasisZ != null)
                {
                    packed.Add(boundsBasisZ[0]);
                    packed.Add(boundsBasisZ[1]);
                    packed.Add(boundsBasisZ[2]);
                }
                else
                {
                    packed.Add(0.0);
                    packed.Add(0.0);
                    packed.Add(1.0);
                }
            }
            return packed;
        }
        /// <summary>
        /// Thrown by ProcessErrorList with all native error messages joined into one message.
        /// </summary>
        public class MapdlEvaluatorException : Exception
        {
            public MapdlEvaluatorException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Describes one requested variable; one instance feeds one index of each parallel list
        /// sent to the native call.
        /// </summary>
        public class InVariableData
        {
            /// <summary>
            /// Unlike the other members, this is a mutable public field rather than a read-only
            /// property.
            /// </summary>
            public ResultDataType ResultDataType;

            public InVariableData(uint id, string fieldName, string quantityName, string unit, ResultDataType resultDataType, bool useNodalAveraging, uint resultSet)
            {
                Id = id;
                FieldName = fieldName;
                QuantityName = quantityName;
                Unit = unit;
                ResultDataType = resultDataType;
                UseNodalAveraging = useNodalAveraging;
                ResultSet = resultSet;
            }

            public uint Id { get; }
            public string FieldName { get; }
            public string QuantityName { get; }
            public string Unit { get; }
            public uint ResultSet { get; }
            public bool UseNodalAveraging { get; }
        }

        /// <summary>
        /// Holds one variable's result: its component count and the per-component minimum and
        /// maximum values returned by the native side.
        /// </summary>
        public class OutVariableData
        {
            internal OutVariableData(uint numComponents, IEnumerable<double> minComponents, IEnumerable<double> maxComponents)
            {
                NumComponents = numComponents;
                MinComponents = minComponents;
                MaxComponents = maxComponents;
            }

            public uint NumComponents { get; }
            public IEnumerable<double> MinComponents { get; }
            public IEnumerable<double> MaxComponents { get; }
        }

        /// <summary>
        /// Maps the result location to the integer code the native call expects: node-scoped 0,
        /// element-scoped 1, and integration points 2. With nodal averaging, integration points
        /// give 0 instead, the same code as node-scoped data. NoneOrUnknown and any value not
        /// listed throw ArgumentOutOfRangeException, and this happens before the native call is
        /// made.
        /// </summary>
        private static int GetLocationDataType(ResultDataType resultDataType, bool useNodalAveraging)
        {
            switch (resultDataType)
            {
                case ResultDataType.NoneOrUnknown:
                    throw new ArgumentOutOfRangeException(nameof(resultDataType), resultDataType, null);
                case ResultDataType.NodeScoped:
                    return 0;
                case ResultDataType.ElementScoped:
                    return 1;
                case ResultDataType.AtIntegrationPoints:
                    return useNodalAveraging ? 0 : 2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultDataType), resultDataType, null);
            }
        }

        /// <summary>
        /// Enumerates variableData once per parallel list, so all lists share the collection's
        /// order. The result list has one entry per count returned by the native side.
        /// </summary>
        public static IReadOnlyCollection<OutVariableData> CreateVolumeFromOneOrMoreResultOverBounds(
            string exportToFileName,
            IReadOnlyCollection<InVariableData> variableData,
            string resultFileName,
            IEnumerable<Ans.Interop.Graphics.ScopingRefData> scopingRefData,
            int unitSystem, IRegionCatalog regionCatalog, string boundsLengthUnit,
            IList<double> boundsOrigin, IList<double> boundsHalfExtent,
            IList<double> boundsBasisX, IList<double> boundsBasisY, IList<double> boundsBasisZ)
        {
            // Each scoping entry becomes four ints (type, reference id, body id, expansion id), so
            // two entries give eight ints. The native side reads them as groups of four.
            var packedScopingRefData = new ListCpp<int>();
            foreach (var managedRefData in scopingRefData)
            {
                packedScopingRefData.Add((int)managedRefData._Type);
                packedScopingRefData.Add(managedRefData._ReferenceId);
                packedScopingRefData.Add(managedRefData._BodyId);
                packedScopingRefData.Add(managedRefData._ExpansionId);
            }
            var packed = PackBoundsIntoListCpp(boundsOrigin, boundsHalfExtent, boundsBasisX, boundsBasisY, boundsBasisZ);

            // Passes the nodal-averaging flag as 0 or 1 and also folds it into the location code.
            VoxelizeOneOrMoreResult_External(exportToFileName,
                packed.Component, boundsLengthUnit,
                new ListCpp<uint>(variableData.Select(v => v.Id)).Component,
                new ListCpp<string>(variableData.Select(v => v.FieldName)).Component,
                new ListCpp<string>(variableData.Select(v => v.QuantityName)).Component,
                new ListCpp<string>(variableData.Select(v => v.Unit)).Component,
                new ListCpp<uint>(variableData.Select(v => v.ResultSet)).Component,
                new ListCpp<int>(variableData.Select(v => GetLocationDataType(v.ResultDataType, v.UseNodalAveraging))).Component,
                new ListCpp<int>(variableData.Select(v => v.UseNodalAveraging ? 1 : 0)).Component,
                resultFileName,
                packedScopingRefData.Component, unitSystem, regionCatalog.Component,
                out var numComponentsComponent, out var minComponentsComponent, out var maxComponentsComponent, out var errorsComponent);

            // Wraps the interfaces returned by the native call so they can be read as managed
            // lists.
            var numComponents = new ListCpp<uint>(numComponentsComponent);
            var minComponents = new ListCpp<IListCpp>(minComponentsComponent);
            var maxComponents = new ListCpp<IListCpp>(maxComponentsComponent);

            var errors = new ListCpp<string>(errorsComponent);
            // Pairs each count with the min and max lists at the same index, so those lists must
            // be at least as long as numComponents. ToList builds every OutVariableData
            // immediately.
            var variables = numComponents.Select(
                (count, index) => new OutVariableData(count,
                    new ListCpp<double>(minComponents[index]),
                    new ListCpp<double>(maxComponents[index]))
            ).ToList();

            // Runs after the results are built, so a native error still throws rather than
            // returning partial results.
            ProcessErrorList(errors);

            return variables;
        }

        /// <summary>
        /// Joins each error followed by a newline. An empty list leaves the string empty, so
        /// nothing is thrown. A list holding only empty strings still yields newlines and therefore
        /// throws.
        /// </summary>
        private static void ProcessErrorList(IEnumerable<string> errors)
        {
            var errorString = "";
            foreach (var error in errors)
            {
                errorString = errorString + error + Environment.NewLine;
            }
            if (!string.IsNullOrEmpty(errorString))
            {
                throw new MapdlEvaluatorException("MAPDL Evaluator: Error(s) occurred during evaluation:" + Environment.NewLine + errorString);
            }
        }
    }
}
