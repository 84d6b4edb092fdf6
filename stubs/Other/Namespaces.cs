// Stand-in for the external spreadsheet library: src/SaveHelper.cs imports this namespace but uses no type
// of it, so it holds only an internal marker that lets the namespace exist.
namespace Syncfusion.XlsIO.Implementation.PivotAnalysis
{
    internal static class NamespaceMarker
    {
    }
}
