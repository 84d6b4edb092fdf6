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
    public partial class DataValidationImpl : IDataValidation
    {
        public ExcelDataType AllowType { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelDataValidationComparisonOperator CompareOperator { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string[] DVRanges { get => throw new NotImplementedException(); }
        public string FirstFormula { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Ptg[] FirstFormulaTokens { get => throw new NotImplementedException(); }
        public bool IsEmptyCellAllowed { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool IsSuppressDropDownArrow { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string[] ListOfValues { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string SecondFormula { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Ptg[] SecondFormulaTokens { get => throw new NotImplementedException(); }
        public void BeginUpdate() => throw new NotImplementedException();
        public void EndUpdate() => throw new NotImplementedException();
    }
}
