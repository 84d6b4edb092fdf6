// Style, protection, image and legend models of the spreadsheet, written from the uses in src/ (open, save and collaborative paths).
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Represents the style of a cell, a rich-text run or a conditional format.
    /// Colours and sizes are CSS-like strings, for example "#FF0000", "11pt" or "12px".
    /// </summary>
    public class CellStyleModel
    {
        /// <summary>
        /// Gets or sets the background colour, for example "#FFFF00".
        /// </summary>
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the font colour, for example "#FF0000".
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the font family name.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the font size in points, for example "11pt".
        /// </summary>
        public string FontSize { get; set; }

        /// <summary>
        /// Gets or sets the font weight (Normal or Bold).
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetFontStyle FontWeight { get; set; }

        /// <summary>
        /// Gets or sets the font style (Normal or Italic).
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetFontStyle FontStyle { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment of the text.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetTextAlign TextAlign { get; set; }

        /// <summary>
        /// Gets or sets the vertical alignment of the text, or superscript and subscript for a rich-text run.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetVerticalAlign VerticalAlign { get; set; }

        /// <summary>
        /// Gets or sets the text indent, for example "42px" or "15pt".
        /// </summary>
        public string TextIndent { get; set; }

        /// <summary>
        /// Gets or sets the text decoration: "underline", "line-through" or "underline line-through".
        /// </summary>
        public string TextDecoration { get; set; }

        /// <summary>
        /// Gets or sets the border of all four edges, for example "1px solid #000000".
        /// </summary>
        public string Border { get; set; }

        /// <summary>
        /// Gets or sets the left border, for example "1px solid #000000".
        /// </summary>
        public string BorderLeft { get; set; }

        /// <summary>
        /// Gets or sets the right border.
        /// </summary>
        public string BorderRight { get; set; }

        /// <summary>
        /// Gets or sets the top border.
        /// </summary>
        public string BorderTop { get; set; }

        /// <summary>
        /// Gets or sets the bottom border.
        /// </summary>
        public string BorderBottom { get; set; }
    }

    /// <summary>
    /// Represents the actions that stay allowed on a protected sheet.
    /// </summary>
    public class ProtectSettingsModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether cells can be selected.
        /// </summary>
        public bool SelectCells { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether unlocked cells can be selected.
        /// </summary>
        public bool SelectUnLockedCells { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether cells can be formatted.
        /// </summary>
        public bool FormatCells { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether columns can be formatted.
        /// </summary>
        public bool FormatColumns { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether rows can be formatted.
        /// </summary>
        public bool FormatRows { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether hyperlinks can be inserted.
        /// </summary>
        public bool InsertLink { get; set; }
    }

    /// <summary>
    /// Represents a picture placed on a sheet.
    /// </summary>
    public class ImageModel
    {
        /// <summary>
        /// Gets or sets the source of the picture: a data URL, a web address or a file path.
        /// </summary>
        public string Src { get; set; }

        /// <summary>
        /// Gets or sets the height of the picture in pixels.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the width of the picture in pixels.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the top offset of the picture in pixels.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the left offset of the picture in pixels.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the picture keeps its position.
        /// </summary>
        public bool PreservePos { get; set; }

        /// <summary>
        /// Gets or sets the anchor cell of the picture as [row, column].
        /// </summary>
        public int[] Address { get; set; }
    }

    /// <summary>
    /// Represents the legend settings of a chart.
    /// </summary>
    public class SpreadsheetLegendSettingsModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the legend is shown. Null means shown.
        /// </summary>
        public bool? Visible { get; set; }

        /// <summary>
        /// Gets or sets the position of the legend.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetLegendPosition Position { get; set; }
    }
}
