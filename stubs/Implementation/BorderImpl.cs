// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One edge's border of a style's cells.</summary>
    internal partial class BorderImpl : IBorder
    {
        private readonly XLWorkbook book;
        private readonly Func<IXLStyle> read;
        private readonly Action<Action<IXLStyle>> write;
        private readonly ExcelBordersIndex edge;

        /// <summary>The <paramref name="edge"/> border of the style read through <paramref name="read"/> and changed through <paramref name="write"/>.</summary>
        internal BorderImpl(XLWorkbook book, Func<IXLStyle> read, Action<Action<IXLStyle>> write, ExcelBordersIndex edge)
        {
            this.book = book;
            this.read = read;
            this.write = write;
            this.edge = edge;
        }

        /// <summary>Gets or sets the line colour; black when none is set.</summary>
        public Color ColorRGB
        {
            get
            {
                IXLBorder border = read().Border;
                XLColor color = edge == ExcelBordersIndex.EdgeLeft ? border.LeftBorderColor
                    : edge == ExcelBordersIndex.EdgeRight ? border.RightBorderColor
                    : edge == ExcelBordersIndex.EdgeTop ? border.TopBorderColor
                    : border.BottomBorderColor;
                return XLColorConvert.ToColor(color, book, System.Drawing.Color.Black);
            }
            set
            {
                XLColor color = XLColorConvert.FromColor(value);
                write(s =>
                {
                    switch (edge)
                    {
                        case ExcelBordersIndex.EdgeLeft:
                            s.Border.LeftBorderColor = color;
                            break;
                        case ExcelBordersIndex.EdgeRight:
                            s.Border.RightBorderColor = color;
                            break;
                        case ExcelBordersIndex.EdgeTop:
                            s.Border.TopBorderColor = color;
                            break;
                        default:
                            s.Border.BottomBorderColor = color;
                            break;
                    }
                });
            }
        }

        /// <summary>Gets or sets the line style; dash-dot kinds read as dashed and hair as dotted.</summary>
        public ExcelLineStyle LineStyle
        {
            get
            {
                IXLBorder border = read().Border;
                XLBorderStyleValues style = edge == ExcelBordersIndex.EdgeLeft ? border.LeftBorder
                    : edge == ExcelBordersIndex.EdgeRight ? border.RightBorder
                    : edge == ExcelBordersIndex.EdgeTop ? border.TopBorder
                    : border.BottomBorder;
                // In this stub, hair reads back as Dotted and every dash or dash-dot kind as
                // Dashed, whereas XlsIO reports each line style as it was set.
                switch (style)
                {
                    case XLBorderStyleValues.None:
                        return ExcelLineStyle.None;
                    case XLBorderStyleValues.Thin:
                        return ExcelLineStyle.Thin;
                    case XLBorderStyleValues.Medium:
                        return ExcelLineStyle.Medium;
                    case XLBorderStyleValues.Thick:
                        return ExcelLineStyle.Thick;
                    case XLBorderStyleValues.Double:
                        return ExcelLineStyle.Double;
                    case XLBorderStyleValues.Dotted:
                    case XLBorderStyleValues.Hair:
                        return ExcelLineStyle.Dotted;
                    default:
                        return ExcelLineStyle.Dashed;
                }
            }
            set
            {
                // Any line style other than the six named here is written as no border in this
                // stub, unlike XlsIO, which keeps styles such as hair and dash-dot.
                XLBorderStyleValues style = value == ExcelLineStyle.Thin ? XLBorderStyleValues.Thin
                    : value == ExcelLineStyle.Medium ? XLBorderStyleValues.Medium
                    : value == ExcelLineStyle.Thick ? XLBorderStyleValues.Thick
                    : value == ExcelLineStyle.Double ? XLBorderStyleValues.Double
                    : value == ExcelLineStyle.Dotted ? XLBorderStyleValues.Dotted
                    : value == ExcelLineStyle.Dashed ? XLBorderStyleValues.Dashed
                    : XLBorderStyleValues.None;
                write(s =>
                {
                    // Every index that is not left, right or top, diagonals included, changes the
                    // bottom edge in this stub, while XlsIO keeps diagonal borders apart.
                    switch (edge)
                    {
                        case ExcelBordersIndex.EdgeLeft:
                            s.Border.LeftBorder = style;
                            break;
                        case ExcelBordersIndex.EdgeRight:
                            s.Border.RightBorder = style;
                            break;
                        case ExcelBordersIndex.EdgeTop:
                            s.Border.TopBorder = style;
                            break;
                        default:
                            s.Border.BottomBorder = style;
                            break;
                    }
                });
            }
        }
    }
}
