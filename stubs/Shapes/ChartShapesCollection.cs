// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Charts live in memory on the worksheet; OpenXmlParts writes them to and reads them from the xlsx.
using System.Linq;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The charts of a worksheet.</summary>
    internal partial class ChartShapesCollection : IChartShapes
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Makes the chart collection of the sheet.</summary>
        internal ChartShapesCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Adds an empty chart named "Chart n".</summary>
        public IChartShape Add()
        {
            ChartShapeImpl chart = new ChartShapeImpl(sheet);
            chart.Name = "Chart " + (Count + 1);
            sheet.ShapeList.Add(chart);
            return chart;
        }

        /// <summary>Gets the number of charts.</summary>
        public int Count
        {
            get { return sheet.ShapeList.OfType<ChartShapeImpl>().Count(); }
        }

        /// <summary>Gets the chart at the zero-based index.</summary>
        public IChartShape this[int index]
        {
            get { return sheet.ShapeList.OfType<ChartShapeImpl>().ElementAt(index); }
        }
    }
}
