// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using Syncfusion.XlsIO.Implementation.Charts;
using Syncfusion.XlsIO.Implementation.Collections;
using Syncfusion.XlsIO.Implementation.Shapes;
using Syncfusion.XlsIO.Interfaces;
using Syncfusion.XlsIO.Parser.Biff_Records;
using Syncfusion.XlsIO.Parser.Biff_Records.Formula;
using Syncfusion.Pdf;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class ThreadedCommentImpl : IThreadedComment
    {
        public void AddReply(string text, string author, DateTime createdTime) => throw new NotImplementedException();
        public string Author { get => throw new NotImplementedException(); }
        public int ColumnIndex { get => throw new NotImplementedException(); }
        public DateTime CreatedTime { get => throw new NotImplementedException(); }
        public void Delete() => throw new NotImplementedException();
        public bool IsResolved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IThreadedComments Replies { get => throw new NotImplementedException(); }
        public int RowIndex { get => throw new NotImplementedException(); }
        public string Text { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
