// Stand-in for the external spreadsheet library: src/SaveHelper.cs imports these two namespaces but uses no type
// of theirs, so each holds only an internal marker that lets the namespace exist.
namespace Syncfusion.XlsIO.Implementation.PivotAnalysis
{
    internal static class NamespaceMarker
    {
    }
}

namespace Syncfusion.XlsIO.Implementation.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}
