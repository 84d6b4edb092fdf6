using System;
using System.Linq;
using System.Collections.Generic;
using Syncfusion.XlsIO;
using Microsoft.Extensions.Caching.Distributed;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text;
using Newtonsoft.Json;
using Syncfusion.XlsIORenderer;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Caching.Memory;
using System.Text.Encodings.Web;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Represents the container for a form control model.
    /// </summary>
    public class FormControlModel
    {
        /// <summary>
        /// Gets or sets the form control type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the form control height.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the form control width.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the form control top.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the form control left.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the form control row index.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// Gets or sets the form control column index.
        /// </summary>
        public int ColIndex { get; set; }

        /// <summary>
        /// Gets or sets the form control linked cell.
        /// </summary>
        public string LinkedCell { get; set; }

        /// <summary>
        /// Gets or sets the form control cell link.
        /// </summary>
        public string CellLink { get; set; }

        /// <summary>
        /// Gets or sets the form control sheet index.
        /// </summary>
        public int SheetIndex { get; set; }

        /// <summary>
        /// Gets or sets the form control text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the form control check state.
        /// </summary>
        public ExcelCheckState? CheckState { get; set; }

        /// <summary>
        /// Gets or sets the form control value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the form control input range.
        /// </summary>
        public string InputRange { get; set; }

        /// <summary>
        /// Gets or sets the form control selected index.
        /// </summary>
        public int? SelectedIndex { get; set; }
    }

    /// <summary>
    /// Bundles form controls by category for a sheet.
    /// </summary>
    public class FormControlsModel
    {
        /// <summary>
        /// Gets a value indicating whether no controls are present.
        /// </summary>
        public bool IsEmpty { get => CheckBoxes.Count == 0 && OptionButtons.Count == 0 && ComboBoxes.Count == 0; }

        /// <summary>
        /// Creates a snapshot from a flat collection of form control models.
        /// </summary>
        /// <param name="controls">
        /// The controls to bundle by category.
        /// </param>
        /// <returns>
        /// A new FormControlsModel with the controls sorted into category lists.
        /// </returns>
        public static FormControlsModel From(IEnumerable<FormControlModel> controls)
        {
            // The result is never null. A null sequence yields a model whose three lists are
            // empty, so IsEmpty is true.
            FormControlsModel model = new FormControlsModel();
            if (controls == null)
                return model;
            foreach (FormControlModel control in controls)
            {
                // Null entries and entries without a type are skipped rather than rejected.
                if (control == null || string.IsNullOrEmpty(control.Type))
                    continue;
                // Matching is exact and case-sensitive, and any other type is dropped silently:
                // "checkbox" or "Label" end up in no list. Input order is kept within each list.
                switch (control.Type)
                {
                    case "CheckBox":
                        model.CheckBoxes.Add(control);
                        break;
                    case "RadioButton":
                        model.OptionButtons.Add(control);
                        break;
                    case "DropDown":
                        model.ComboBoxes.Add(control);
                        break;
                }
            }
            return model;
        }

        /// <summary>
        /// Gets or sets the form controls model check boxes.
        /// </summary>
        public List<FormControlModel> CheckBoxes { get; set; } = new List<FormControlModel>();

        /// <summary>
        /// Gets or sets the form controls model option buttons.
        /// </summary>
        public List<FormControlModel> OptionButtons { get; set; } = new List<FormControlModel>();

        /// <summary>
        /// Gets or sets the form controls model combo boxes.
        /// </summary>
        public List<FormControlModel> ComboBoxes { get; set; } = new List<FormControlModel>();
    }

    /// <summary>
    /// Provides the spreadsheet renderer operations.
    /// </summary>
    public class SpreadsheetRenderer
    {
        /// <summary>
        /// The cache used for chunked transfers.
        /// </summary>
        IDistributedCache? m_memoryCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpreadsheetRenderer"/> class.
        /// </summary>
        /// <param name="memoryCache">
        /// The memory cache to use for chunked transfers (or <see langword="null"/> if unused).
        /// </param>
        public SpreadsheetRenderer(IDistributedCache? memoryCache)
        {
            // A null cache turns chunking off. Loads return the whole serialized result inline,
            // and fetch requests return an empty string.
            m_memoryCache = memoryCache;
        }

        /// <summary>
        /// Opens a request.
        /// </summary>
        /// <param name="openRequest">
        /// The parameters for opening the file.
        /// </param>
        /// <param name="expirationTime">
        /// The sliding expiration time for the cached document (in minutes).
        /// </param>
        /// <returns>
        /// The serialized open result (document id or workbook chunk) as a string.
        /// </returns>
        public string Open(OpenRequest openRequest, int expirationTime = 15)
        {
            string serializedResult = string.Empty;
            ChunkHandle chunkHandle = new ChunkHandle();
            // Without a payload the handle keeps its defaults (ChunkSize 0, DocumentId null),
            // which later means the load result is returned inline.
            if (!string.IsNullOrEmpty(openRequest.ChunkPayload))
            {
                chunkHandle = JsonConvert.DeserializeObject<ChunkHandle>(openRequest.ChunkPayload);
            }
            // A file or a sheet password makes this a load request. Anything else is treated as a
            // request for the next slice of a cached load result.
            if (openRequest.File != null || !string.IsNullOrEmpty(openRequest.SheetPassword))
            {
                Workbook workbook = Workbook.Instance;
                serializedResult = workbook.LoadRequest(openRequest);
                // Chunking happens only when the client sent a non-zero chunk size and a cache
                // exists; otherwise the load result goes back unchanged.
                if (chunkHandle.ChunkSize != 0 && m_memoryCache != null)
                {
                    // Status results are matched by substring and returned inline, so the client
                    // reads them directly instead of fetching them in pieces.
                    if (!string.IsNullOrEmpty(serializedResult) && (!serializedResult.Contains("FileSizeLimitExceeded") && !serializedResult.Contains("DataLimitExceeded") && !serializedResult.Contains("ExternalWorkbook") && !serializedResult.Contains("InCorrectSheetPassword") && !serializedResult.Contains("CorrectSheetPassword") && !serializedResult.Contains("InCorrectPassword") && !serializedResult.Contains("UnsupportedFile")))
                    {
                        // The cache stores UTF-8 bytes, so chunkTotalCount and every offset below
                        // count bytes, not characters. A non-ASCII character takes two to four
                        // bytes and a slice boundary can fall inside one, so slices must be joined
                        // before decoding.
                        byte[] bytes = Encoding.UTF8.GetBytes(serializedResult);
                        var data = new Dictionary<string, object>();
                        data.Add("chunkTotalCount", bytes.Length);
                        if (m_memoryCache != null)
                        {
                            // Reusing a document id replaces the earlier entry for that id.
                            if (!string.IsNullOrEmpty(chunkHandle.DocumentId) && m_memoryCache.Get(chunkHandle.DocumentId) != null)
                            {
                                m_memoryCache.Remove(chunkHandle.DocumentId);
                            }
                            // A new "spreadsheet_" id is made only when the client supplied none.
                            var workbookId = !string.IsNullOrEmpty(chunkHandle.DocumentId) ? chunkHandle.DocumentId : ("spreadsheet_" + Guid.NewGuid().ToString());
                            // The entry is kept for expirationTime minutes after its last access
                            // (15 by default).
                            m_memoryCache.Set(workbookId, bytes, new DistributedCacheEntryOptions { SlidingExpiration = TimeSpan.FromMinutes(expirationTime) });
                            data.Add("documentId", workbookId);
                        }
                        // The reply now carries only the byte count and the document id; the
                        // content itself must be fetched in slices.
                        serializedResult = JsonConvert.SerializeObject(data);
                    }
                }
            }
            else
            {
                if (m_memoryCache != null)
                {
                    var bytes = m_memoryCache.Get(chunkHandle.DocumentId);
                    // A missing or expired entry, a chunk size of zero or less, or a negative
                    // start leaves the result empty.
                    if (bytes != null && bytes.Length > 0 && chunkHandle.ChunkSize > 0 && chunkHandle.CurrentChunk >= 0)
                    {
                        // Length is the chunk size rounded up and capped at the total: ChunkSize
                        // 1000.5 over 1500 bytes gives 1001.
                        var bytesValues = new byte[(int)Math.Min(Math.Ceiling(chunkHandle.ChunkSize), bytes.Length)];
                        int count = 0, endValue = 0;
                        // CurrentChunk is a byte offset, not a chunk number. Because ChunkSize is
                        // a double, a bound of start + 1000.5 runs 1001 iterations, matching the
                        // rounded-up buffer.
                        for (var index = chunkHandle.CurrentChunk; index < chunkHandle.CurrentChunk + chunkHandle.ChunkSize; index++)
                        {
                            if (index < bytes.Length)
                            {
                                bytesValues[count] = bytes[index];
                                count++;
                                // If the start is past the end, nothing is copied and currentChunk
                                // stays 0. Otherwise the copied byte count is currentChunk -
                                // startIndex + 1.
                                endValue = index;
                            }
                            else
                            {
                                break;
                            }
                        }
                        var data = new Dictionary<string, object>();
                        // Newtonsoft writes a byte array as a base64 string.
                        data.Add("chunk", bytesValues);
                        data.Add("startIndex", chunkHandle.CurrentChunk);
                        data.Add("currentChunk", endValue);
                        // LoopIndex is not used here; it is echoed back unchanged.
                        data.Add("loopIndex", chunkHandle.LoopIndex);
                        serializedResult = JsonConvert.SerializeObject(data);
                    }
                }
            }
            return serializedResult;
        }
    }
}
