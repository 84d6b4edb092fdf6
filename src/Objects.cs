using System;
using System.Linq;
using Syncfusion.XlsIO;
using Microsoft.Extensions.Caching.Distributed;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Syncfusion.XlsIORenderer;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Caching.Memory;
using System.Text.Encodings.Web;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Represents the container for an open request.
    /// </summary>
    public class OpenRequest
    {
        /// <summary>
        /// Gets or sets a value for file data.
        /// </summary>
        public object File { get; set; }

        /// <summary>
        /// Gets or sets a value for file password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value for sheet password.
        /// </summary>
        public string SheetPassword { get; set; }

        /// <summary>
        /// Gets or sets a value for sheet index.
        /// </summary>
        public int SheetIndex { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the request.
        /// </summary>        
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the chunk payload for chunked transfer.
        /// </summary>
        public string ChunkPayload { get; set; }

        /// <summary>
        /// Gets or sets the value indicates whether the full calculation should be done during the file load.
        /// </summary>
        public bool IsManualCalculationEnabled { get; set; }

        /// <summary>
        /// When <see langword="false"/>, requests from the client to open external workbooks will be denied.
        /// </summary>
        public bool AllowExternalWorkbook { get; set; } = true;

        /// <summary>
        /// Gets or sets the value that can bypass the security check while parsing the workbook.
        /// </summary>
        public ThresholdLimit ThresholdLimit { get; set; } = new ThresholdLimit();

        /// <summary>
        /// Gets or sets the value indicates whether the workbook loading is performed partially or fully.
        /// </summary>
        public WorkbookParseOptions? ParseOptions { get; set; }

        /// <summary>
        /// Gets or sets the value indicates whether all columns(up to 16384) display in the UI in case the used range is less.
        /// </summary>
        public bool UsedRangeIncludesValuesOnly { get; set; }
    }

    /// <summary>
    /// Represents threshold limits for opening very large or complex spreadsheets.
    /// </summary>
    public class ThresholdLimit
    {
        /// <summary>
        /// Maximum allowed file size in bytes before rejecting or handling the file differently (e.g., partial load).
        /// </summary>
        public long MaximumFileSize { get; set; }

        /// <summary>
        /// Maximum allowed data limit in bytes for the workbook data.
        /// </summary>
        public long MaximumDataLimit { get; set; }
    }

    /// <summary>
    /// Represents options to customize the parsing behavior when loading a workbook ,used to enhance file load performance by selectively ignoring specific components during parsing.
    /// </summary>
    public class WorkbookParseOptions
    {
        /// <summary>
        /// When <see langword="true"/>, cell style and conditional format rule styles are ignored.
        /// Enhances file load performance if style-related information is not needed.
        /// </summary>
        public bool IgnoreStyle { get; set; }

        /// <summary>
        /// When <see langword="true"/>, cell number format (and format related conditional formatting) is ignored.
        /// Enhances file load performance if cell number formats are not needed.
        /// </summary>
        public bool IgnoreFormat { get; set; }

        /// <summary>
        /// When <see langword="true"/>, chart definitions are not loaded.
        /// Enhances file load performance if charts are not needed.
        /// </summary>
        public bool IgnoreChart { get; set; }

        /// <summary>
        /// When <see langword="true"/>, image data is not loaded.
        /// Enhances file load performance if images are not required.
        /// </summary>
        public bool IgnoreImage { get; set; }

        /// <summary>
        /// When <see langword="true"/>, merged cell ranges are ignored.
        /// Enhances file load performance if merged cells are not required.
        /// </summary>
        public bool IgnoreMergedCell { get; set; }

        /// <summary>
        /// When <see langword="true"/>, cell formulas and formula related conditional formatting are ignored.
        /// Enhances file load performance if formulas are not needed.
        /// </summary>
        public bool IgnoreFormula { get; set; }

        /// <summary>
        /// When <see langword="true"/>, cell validation rules are ignored.
        /// Enhances file load performance if data validation is not needed.
        /// </summary>
        public bool IgnoreValidation { get; set; }

        /// <summary>
        /// When <see langword="true"/>, conditional formatting rules are ignored.
        /// Enhances file load performance if conditional formatting is not required.
        /// </summary>
        public bool IgnoreConditionalFormat { get; set; }
    }

    /// <summary>
    /// Read from OpenRequest.ChunkPayload with Newtonsoft, so JSON keys must match these property
    /// names. Newtonsoft matches them case-insensitively.
    /// </summary>
    internal class ChunkHandle
    {
        /// <summary>
        /// Fractional sizes round up: 1000.5 gives 1001 bytes. Zero on a load means no chunking,
        /// and zero or less on a fetch returns nothing.
        /// </summary>
        public double ChunkSize { get; set; }
        /// <summary>
        /// Byte offset of the first byte to send, not an ordinal chunk number. It is echoed as
        /// startIndex, and negative values return nothing.
        /// </summary>
        public int CurrentChunk { get; set; }
        /// <summary>
        /// Not interpreted by the server; it is copied into the reply as loopIndex.
        /// </summary>
        public int LoopIndex { get; set; }
        /// <summary>
        /// Cache key of the stored result. Empty on a load makes the server generate one, and a
        /// value given on a load overwrites any entry under that key.
        /// </summary>
        public string DocumentId { get; set; }
    }
}
