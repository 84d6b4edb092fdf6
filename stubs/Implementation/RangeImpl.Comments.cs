// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Threaded comments of a range: they live in memory on the range's worksheet.
using System;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class RangeImpl
    {
        /// <summary>Adds a thread at the range's first cell, replacing the thread that cell had.</summary>
        public IThreadedComment AddThreadedComment(string text, string author, DateTime createdTime)
        {
            int row = Areas[0].RangeAddress.FirstAddress.RowNumber;
            int column = Areas[0].RangeAddress.FirstAddress.ColumnNumber;
            Sheet.ThreadList.At(row, column)?.Delete();
            return Sheet.ThreadList.Add(row, column, text, author, createdTime);
        }

        /// <summary>Gets the thread at the range's first cell, or null.</summary>
        public IThreadedComment ThreadedComment
        {
            get
            {
                if (Areas.Count == 0)
                {
                    return null;
                }
                return Sheet.ThreadList.At(Areas[0].RangeAddress.FirstAddress.RowNumber, Areas[0].RangeAddress.FirstAddress.ColumnNumber);
            }
        }
    }
}
