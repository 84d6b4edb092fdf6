// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The note (ClosedXML cell comment) of one cell.</summary>
    internal partial class CommentShapeImpl : ICommentShape
    {
        private readonly IXLCell cell;

        /// <summary>The note of <paramref name="cell"/>; it is made when first written if the cell has none.</summary>
        internal CommentShapeImpl(IXLCell cell)
        {
            this.cell = cell;
        }

        private IXLComment Note
        {
            get { return cell.HasComment ? cell.GetComment() : cell.CreateComment(); }
        }

        /// <summary>Gets or sets whether the note is always shown.</summary>
        public bool IsVisible
        {
            get { return cell.HasComment && cell.GetComment().Visible; }
            set { Note.Visible = value; }
        }

        /// <summary>Removes the note from its cell.</summary>
        public void Remove()
        {
            if (cell.HasComment)
            {
                cell.GetComment().Delete();
            }
        }

        /// <summary>Gets the note's text (null once removed) or replaces it.</summary>
        public string Text
        {
            get { return cell.HasComment ? cell.GetComment().Text : null; }
            set
            {
                IXLComment note = Note;
                note.ClearText();
                note.AddText(value ?? string.Empty);
            }
        }

        /// <summary>Gets the note's column (one-based).</summary>
        public int Column
        {
            get { return cell.Address.ColumnNumber; }
        }

        /// <summary>Gets the note's row (one-based).</summary>
        public int Row
        {
            get { return cell.Address.RowNumber; }
        }
    }
}
