// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// The sheet's shapes: pictures are ClosedXML's; charts, form controls and threaded comments live in memory here.
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel.Drawings;
using Syncfusion.XlsIO.Implementation.Shapes;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class WorksheetImpl
    {
        private readonly List<ShapeImpl> shapeList = new List<ShapeImpl>();
        private ChartShapesCollection charts;
        private CheckBoxesCollection checkBoxes;
        private ComboBoxesCollection comboBoxes;
        private OptionButtonsCollection optionButtons;
        private PicturesCollection pictures;
        private ShapesCollection shapes;
        private ThreadedCommentsCollection threadedComments;

        /// <summary>Gets the charts of the sheet.</summary>
        public IChartShapes Charts
        {
            get { return charts ?? (charts = new ChartShapesCollection(this)); }
        }

        /// <summary>Gets the check boxes of the sheet.</summary>
        public ICheckBoxes CheckBoxes
        {
            get { return checkBoxes ?? (checkBoxes = new CheckBoxesCollection(this)); }
        }

        /// <summary>Gets the combo boxes of the sheet.</summary>
        public IComboBoxes ComboBoxes
        {
            get { return comboBoxes ?? (comboBoxes = new ComboBoxesCollection(this)); }
        }

        /// <summary>Gets the option buttons of the sheet.</summary>
        public IOptionButtons OptionButtons
        {
            get { return optionButtons ?? (optionButtons = new OptionButtonsCollection(this)); }
        }

        /// <summary>Gets the pictures of the sheet.</summary>
        public IPictures Pictures
        {
            get { return pictures ?? (pictures = new PicturesCollection(this)); }
        }

        /// <summary>Gets all shapes of the sheet.</summary>
        public IShapes Shapes
        {
            get { return shapes ?? (shapes = new ShapesCollection(this)); }
        }

        /// <summary>Gets the threaded comments of the sheet.</summary>
        public IThreadedComments ThreadedComments
        {
            get { return ThreadList; }
        }

        /// <summary>Gets the threaded comments of the sheet as their collection.</summary>
        internal ThreadedCommentsCollection ThreadList
        {
            get { return threadedComments ?? (threadedComments = new ThreadedCommentsCollection(this)); }
        }

        /// <summary>
        /// Moves the threads at or after the one-based row (or column) index by count, which is negative after a delete;
        /// the threads on deleted rows (or columns) are removed.
        /// </summary>
        internal void ShiftThreads(bool rows, int index, int count)
        {
            foreach (ThreadedCommentImpl thread in ThreadList.Items.ToList())
            {
                int position = rows ? thread.RowIndex : thread.ColumnIndex;
                if (position < index)
                {
                    continue;
                }
                if (position < index - count)
                {
                    thread.Delete();
                    continue;
                }
                foreach (ThreadedCommentImpl comment in thread.ReplyList.Items.Append(thread))
                {
                    if (rows)
                    {
                        comment.RowIndex += count;
                    }
                    else
                    {
                        comment.ColumnIndex += count;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the shapes of the sheet in order. ClosedXML's pictures are matched first: a picture that ClosedXML
        /// holds but the list does not is added, and one that ClosedXML no longer holds is dropped.
        /// </summary>
        internal List<ShapeImpl> ShapeList
        {
            get
            {
                List<IXLPicture> held = Sheet.Pictures.ToList();
                shapeList.RemoveAll(s => s is PictureShapeImpl p && !held.Contains(p.XLPicture));
                foreach (IXLPicture picture in held)
                {
                    if (!shapeList.Any(s => s is PictureShapeImpl p && p.XLPicture == picture))
                    {
                        shapeList.Add(new PictureShapeImpl(this, picture));
                    }
                }
                return shapeList;
            }
        }
    }
}
