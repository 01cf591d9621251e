/*
 * Static helpers: a cursor-over-viewport test, a material lookup by library index, and a parameter
 * block entry's ID and local name found from its position.
 */
using Autodesk.Max;
using MaxExplorerBindings;
using System;

namespace Prinotix.Sweep.MaxLayers
{
    public static class Utilities
    {
		/// <summary>
		/// Returns -2 when the cursor is not over a viewport, otherwise 1.
		/// </summary>
		public static int GetCursorOverViewport()
		{
			if (!ExplorerUtilities.GetCursorOverViewport())
			{
				return -2;
			}
			return 1;
		}


		public static IMtlBase GetMtlFromMatlib(IMtlBaseLib matLibrary, int matIndex)
		{
			return ((ITab<IMtlBase>)matLibrary)[matIndex];
		}


		public static Int16 GetParamBlock2Name(IIParamBlock2 block, int p, out String name)
		{
			Int16 paramID;

			// Converts position p to its parameter ID, which serves both the name lookup and the
			// return value.
			paramID = block.IndextoID(p);
			name = block.GetLocalName(paramID, 0, false);

			return(paramID); 
		}
	
	}
}
