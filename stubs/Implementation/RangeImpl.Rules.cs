// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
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
    public partial class RangeImpl
    {
        /// <summary>Gets the conditional format rules that cover exactly this range's areas; AddCondition adds one over all of them.</summary>
        public IConditionalFormats ConditionalFormats { get => Sheet.RuleGroup(Areas); }

        /// <summary>Gets the data validation rule of this range's areas; its setters write the sheet's rule for them.</summary>
        public IDataValidation DataValidation { get => new DataValidationImpl(this); }
    }
}
