using Autodesk.Max;
using MaxExplorerBindings;
using System;

namespace Prinotix.Fusion.MaxLayers
{
    public static class Utilities
    {
        public static int GetCursorOverViewport()
        {
            return ExplorerUtilities.GetCursorOverViewport() ? 1 : -2;
        }

        /// <summary>
        /// Retrieve the IMtlBase from a MatLibrary by its index.
        /// </summary>
        public static IMtlBase GetMtlFromMatlib(IMtlBaseLib matLibrary, int matIndex)
        {
            // The material library is cast to a tab of materials so it can be indexed; the cast
            // throws if the object does not support ITab<IMtlBase>.
            var mtlTab = (ITab<IMtlBase>)matLibrary;
            // The tab indexer takes an IntPtr, so the int index is widened before lookup.
            return mtlTab[(IntPtr)matIndex];
        }

        /// <summary>
        /// Return the parameter ID as out parameter name.
        /// </summary>
        /// <param name="block">Parameter block</param>
        /// <param name="p">index of parameter</param>
        /// <param name="name">the name of parameter as out parameter</param>
        /// <returns>The ID of the parameter</returns>
        public static short GetParamBlock2Name(IIParamBlock2 block, int p, out string name)
        {
            var id = block.IndextoID(p);
            // The display name is looked up by ID, not by index, so the index is converted to an
            // ID first.
            name = block.GetLocalName(id, 0);
            return id;
        }
    }
}
