// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A text shown by a column's filter.</summary>
    public partial class TextFilter : IMultipleFilter
    {
        internal TextFilter(string text)
        {
            Text = text;
        }

        /// <summary>Gets the text of this item.</summary>
        public string Text { get; }

        /// <summary>Gets the kind of item: a text value.</summary>
        public ExcelCombinationFilterType CombinationFilterType { get => ExcelCombinationFilterType.StringValue; }
    }
}
