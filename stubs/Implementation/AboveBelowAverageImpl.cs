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
    /// <summary>The above/below average setting of a conditional format rule.</summary>
    public partial class AboveBelowAverageImpl : IAboveBelowAverage
    {
        private readonly ConditionalFormatImpl owner;
        private ExcelCFAverageType averageType = ExcelCFAverageType.AboveAverage;

        internal AboveBelowAverageImpl(ConditionalFormatImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets or sets whether values above or below the average are highlighted.</summary>
        public ExcelCFAverageType AverageType
        {
            get => averageType;
            set
            {
                averageType = value;
                owner.Changed();
            }
        }

        /// <summary>Takes the setting read from the sheet.</summary>
        internal void Load(ExcelCFAverageType type)
        {
            averageType = type;
        }
    }
}
