// Stand-in for the 3ds Max host assembly Autodesk.Max: the interfaces the product names.
// Both SDK generations' members are declared, so the 001 and 004 copies both compile.
using System;

namespace Autodesk.Max
{
    public interface IMtlBase
    {
    }

    public interface IMtlBaseLib
    {
    }

    public interface ITab<T>
    {
        T this[IntPtr index] { get; }
        T this[int index] { get; }
    }

    public interface IIParamBlock2
    {
        short IndextoID(int index);
        string GetLocalName(short id, int tabIndex);
        string GetLocalName(short id, int tabIndex, bool forceLocalName);
    }
}

namespace MaxExplorerBindings
{
    public static class ExplorerUtilities
    {
        /// <summary>There are no viewports here, so the cursor is never over one.</summary>
        public static bool GetCursorOverViewport() => false;
    }
}

namespace CSharpUtilities
{
    public static class DelegateCaller
    {
        public static void Call<T>(EventHandler<T> handler, object sender, T e) => handler?.Invoke(sender, e);
    }
}
