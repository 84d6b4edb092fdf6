// Save request settings of the spreadsheet, written from the uses in src/ (Workbook.Save and SaveHelper).
using Syncfusion.XlsIO;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Represents the container for a save request. The property names are the names of the
    /// posted form fields.
    /// </summary>
    public class SaveSettings
    {
        private string pdfLayoutSettings;
        private ExcelVersion? versionType;

        /// <summary>
        /// Gets or sets the spreadsheet model to save, as JSON.
        /// </summary>
        public string JSONData { get; set; }

        /// <summary>
        /// Gets or sets the PDF layout settings, as JSON. When none are sent, "{}" is returned so
        /// that the defaults of <see cref="PDFLayoutSettings"/> apply.
        /// </summary>
        public string PdfLayoutSettings
        {
            get { return string.IsNullOrEmpty(pdfLayoutSettings) ? "{}" : pdfLayoutSettings; }
            set { pdfLayoutSettings = value; }
        }

        /// <summary>
        /// Gets or sets the name of the saved file. Its extension is replaced by the one of
        /// <see cref="SaveType"/>.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the format of the saved file.
        /// </summary>
        public SaveType SaveType { get; set; }

        /// <summary>
        /// Gets or sets the file version. Unless set, it follows <see cref="SaveType"/>:
        /// Excel97to2003 for xls, Excel2016 otherwise.
        /// </summary>
        public ExcelVersion VersionType
        {
            get { return versionType ?? (SaveType == SaveType.Xls ? ExcelVersion.Excel97to2003 : ExcelVersion.Excel2016); }
            set { versionType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether formulas may call functions that are not known.
        /// </summary>
        public bool AllowCustomFormula { get; set; }

        /// <summary>
        /// Gets the MIME type of the saved file.
        /// </summary>
        /// <returns>The MIME type for <see cref="SaveType"/>.</returns>
        public string GetContentType()
        {
            switch (SaveType)
            {
                case SaveType.Xls:
                    return "application/vnd.ms-excel";
                case SaveType.Csv:
                    return "text/csv";
                case SaveType.Pdf:
                    return "application/pdf";
                default:
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            }
        }
    }

    /// <summary>
    /// Represents the page layout of a PDF export.
    /// </summary>
    public class PDFLayoutSettings
    {
        /// <summary>
        /// Gets or sets the page orientation of every sheet.
        /// </summary>
        public ExcelPageOrientation Orientation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether each sheet is fitted on one page.
        /// </summary>
        public bool FitSheetOnOnePage { get; set; }
    }

    /// <summary>
    /// Specifies the format of a saved file. The lower-cased name is the file extension.
    /// </summary>
    public enum SaveType
    {
        /// <summary>
        /// Excel 2007 and later workbook (.xlsx).
        /// </summary>
        Xlsx,
        /// <summary>
        /// Excel 97-2003 workbook (.xls).
        /// </summary>
        Xls,
        /// <summary>
        /// Comma-separated values (.csv).
        /// </summary>
        Csv,
        /// <summary>
        /// Portable document format (.pdf).
        /// </summary>
        Pdf
    }
}
