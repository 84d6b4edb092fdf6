// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Threaded comments live in memory on the worksheet; OpenXmlParts writes them to and reads them from the xlsx.
using System;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A threaded comment on a cell (a thread), or a reply in a thread.</summary>
    internal partial class ThreadedCommentImpl : IThreadedComment
    {
        private readonly ThreadedCommentsCollection owner;
        private readonly ThreadedCommentsCollection replies;

        /// <summary>Makes a comment at the one-based cell, in <paramref name="owner"/>: the sheet's list of threads, or a thread's list of replies.</summary>
        internal ThreadedCommentImpl(WorksheetImpl sheet, ThreadedCommentsCollection owner, int row, int column, string text, string author, DateTime createdTime)
        {
            this.owner = owner;
            RowIndex = row;
            ColumnIndex = column;
            Text = text;
            Author = author;
            CreatedTime = createdTime;
            replies = new ThreadedCommentsCollection(sheet);
        }

        /// <summary>Adds a reply at the end of the thread.</summary>
        public void AddReply(string text, string author, DateTime createdTime)
        {
            replies.Add(RowIndex, ColumnIndex, text, author, createdTime);
        }

        /// <summary>Gets the author's name.</summary>
        public string Author { get; internal set; }

        /// <summary>Gets the one-based column of the comment's cell.</summary>
        public int ColumnIndex { get; internal set; }

        /// <summary>Gets the time the comment was written.</summary>
        public DateTime CreatedTime { get; internal set; }

        /// <summary>Deletes the comment (a thread with its replies).</summary>
        public void Delete()
        {
            owner.Items.Remove(this);
        }

        /// <summary>Gets or sets whether the thread is resolved.</summary>
        public bool IsResolved { get; set; }

        /// <summary>Gets the replies of the thread.</summary>
        public IThreadedComments Replies
        {
            get { return replies; }
        }

        /// <summary>Gets the replies of the thread as their collection.</summary>
        internal ThreadedCommentsCollection ReplyList
        {
            get { return replies; }
        }

        /// <summary>Gets the one-based row of the comment's cell.</summary>
        public int RowIndex { get; internal set; }

        /// <summary>Gets or sets the text.</summary>
        public string Text { get; set; }
    }
}
