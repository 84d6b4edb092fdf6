// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Threaded comments live in memory on the worksheet; OpenXmlParts writes them to and reads them from the xlsx.
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The threads of a sheet, or the replies of one thread.</summary>
    internal partial class ThreadedCommentsCollection : IThreadedComments
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Makes the thread list of a sheet or the reply list of one of its threads.</summary>
        internal ThreadedCommentsCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Gets the comments in order.</summary>
        internal List<ThreadedCommentImpl> Items { get; } = new List<ThreadedCommentImpl>();

        /// <summary>Gets the number of comments.</summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>Gets the comment at the zero-based index.</summary>
        public IThreadedComment this[int index]
        {
            get { return Items[index]; }
        }

        /// <summary>Adds a comment at the one-based cell, after the existing ones.</summary>
        internal ThreadedCommentImpl Add(int row, int column, string text, string author, System.DateTime createdTime)
        {
            ThreadedCommentImpl comment = new ThreadedCommentImpl(sheet, this, row, column, text, author, createdTime);
            Items.Add(comment);
            return comment;
        }

        /// <summary>Gets the thread at the one-based cell, or null.</summary>
        internal ThreadedCommentImpl At(int row, int column)
        {
            return Items.FirstOrDefault(c => c.RowIndex == row && c.ColumnIndex == column);
        }
    }
}
