// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Collections;
using System.Collections.Generic;
using Syncfusion.XlsIO.Implementation.Shapes;

namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>The series of a chart, in order.</summary>
    internal partial class ChartSeriesCollection : IChartSeries
    {
        private readonly ChartShapeImpl chart;

        /// <summary>Makes the empty series list of the chart.</summary>
        internal ChartSeriesCollection(ChartShapeImpl chart)
        {
            this.chart = chart;
        }

        /// <summary>Gets the series as a list.</summary>
        internal List<ChartSerieImpl> Items { get; } = new List<ChartSerieImpl>();

        /// <summary>Adds an empty series at the end.</summary>
        public IChartSerie Add()
        {
            ChartSerieImpl serie = new ChartSerieImpl(chart);
            Items.Add(serie);
            return serie;
        }

        /// <summary>Gets the number of series.</summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>Gets the series at the zero-based index.</summary>
        public IChartSerie this[int index]
        {
            get { return Items[index]; }
        }

        /// <summary>Enumerates the series in order.</summary>
        public IEnumerator<IChartSerie> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
