/*
 * Turns uploaded or URL-referenced spreadsheet files into JSON for the client and saves workbooks
 * through SaveHelper. Open calls go through a lazily created singleton under one static lock.
 * ProcessRequest chooses between resuming a cached request by Guid, checking a sheet password
 * against the workbook kept from an earlier load, or reading a new file. A new file is checked for
 * extension and size, opened with XlsIO, and checked against data-size and external-link limits
 * before SheetOpen serializes it. When a limit is hit, the file bytes or the opened workbook are
 * cached under a new GUID and an alert naming the condition is returned, so a follow-up request
 * carrying that GUID can continue. The chunked Open overload caches the whole JSON as UTF-8 bytes
 * under a document id and serves slices of it on later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Syncfusion.XlsIO;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Workbook class helps to save or export the Workbook as Xlsx format and helps to open Xlsx file.
    /// </summary>
    public class Workbook
    {
        /// <summary>
        /// s_lock guards creation of the singleton and also serializes the Open, Load and
        /// LoadRequest paths, so those paths process one file at a time.
        /// </summary>
        private static readonly object s_lock = new object();
        private static readonly object s_implock = new object();
        /// <summary>
        /// The cache belongs to the singleton. It holds pending file bytes, opened workbooks and
        /// chunk payloads, keyed by GUID or document id.
        /// </summary>
        private readonly IMemoryCache _cache = new MemoryCache(new MemoryCacheOptions());
        private static Workbook s_instance;
        private static SheetOpen s_import;
        /// <summary>
        /// The sheet-password path reads this field, so it relies on an earlier load on this
        /// instance having set it. The one-argument Open clears it after each call.
        /// </summary>
        private IWorkbook workbook;
        /// <summary>
        /// Filled by GetResponse and read by the URL branch of ProcessRequest.
        /// </summary>
        private Stream stream;
        private byte[] bytearray;
        /// <summary>
        /// Double-checked locking: the second null test stops two threads that both passed the
        /// first test from creating two instances.
        /// </summary>
        internal static Workbook Instance
        {
            get
            {
                if (s_instance == null)
                {
                    lock (s_lock)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new Workbook();
                        }
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Created lazily like Instance; the one-argument Open sets it back to null, so the next
        /// open gets a fresh importer.
        /// </summary>
        internal static SheetOpen SpreadSheetImport
        {
            get
            {
                if (s_import == null)
                {
                    lock (s_implock)
                    {
                        if (s_import == null)
                        {
                            s_import = new SheetOpen();
                        }
                    }
                }

                return s_import;
            }
        }

        /// <summary>
        /// To convert Excel to JSON format.
        /// </summary>
        /// <param name="openRequest">OpenRequest.</param>
        /// <returns>JSONResult response.</returns>
        public static string Open(OpenRequest openRequest)
        {
            if (openRequest != null)
            {
                // Resetting workbook and the importer inside the lock keeps state from this
                // request out of the next one.
                lock (s_lock)
                {
                    string result = Instance.ProcessRequest(openRequest);
                    Instance.workbook = null;
                    s_import = null;
                    return result;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// To convert Excel to JSON chunk serialized string.
        /// </summary>
        /// <param name="openRequest">OpenRequest.</param>
        /// <param name="expirationTime">Expiration time for the sliding expiration.</param>
        /// <returns>JSONResult response in chunk serialized string.</returns>
        public static string Open(OpenRequest openRequest, int expirationTime)
        {
            // The first call, carrying File or SheetPassword, loads the file. When ChunkSize is
            // non-zero it stores the JSON and returns only its byte count and document id. Later
            // calls carrying neither read slices from the cached bytes.
            string result = string.Empty;
            var chunkHandle = new ChunkHandle();
            // With no payload the default ChunkHandle has ChunkSize 0, so the loaded result is
            // returned whole.
            if (!string.IsNullOrEmpty(openRequest.ChunkPayload))
            {
                chunkHandle = JsonConvert.DeserializeObject<ChunkHandle>(openRequest.ChunkPayload);
            }

            IMemoryCache cache = Instance._cache;
            if (openRequest.File != null || !string.IsNullOrEmpty(openRequest.SheetPassword))
            {
                result = Load(openRequest);
                // Alert results are passed through as they are, so the client gets the message
                // instead of chunk metadata.
                if (chunkHandle.ChunkSize != 0
                    && !string.IsNullOrEmpty(result)
                    && !result.Contains("FileSizeLimitExceeded")
                    && !result.Contains("DataLimitExceeded")
                    && !result.Contains("ExternalWorkbook")
                    && !result.Contains("InCorrectSheetPassword")
                    && !result.Contains("CorrectSheetPassword")
                    && !result.Contains("InCorrectPassword")
                    && !result.Contains("UnsupportedFile")
                    && !result.Contains("NeedPassword"))
                {
                    var byteArr = System.Text.Encoding.UTF8.GetBytes(result);
                    var chunkResponse = new Dictionary<string, object>();
                    // This is a byte length, not a number of chunks: a 1,000,000-byte JSON gives
                    // 1000000.
                    chunkResponse.Add("chunkTotalCount", byteArr.Length);

                    if (cache != null)
                    {
                        bool isPresentInCache = false;
                        if (!string.IsNullOrEmpty(chunkHandle.DocumentId))
                        {
                            object previousChunkDetail;
                            isPresentInCache = cache.TryGetValue(chunkHandle.DocumentId, out previousChunkDetail);
                        }

                        // An existing entry under the same id is removed so the new payload
                        // replaces it.
                        if (isPresentInCache)
                        {
                            cache.Remove(chunkHandle.DocumentId);
                        }

                        var sessionData = new Dictionary<string, object>();
                        sessionData.Add("chunk", byteArr);
                        // The client's document id is reused when given; otherwise a new
                        // "spreadsheet_"-prefixed GUID is made.
                        var documentId = !string.IsNullOrEmpty(chunkHandle.DocumentId)
                            ? chunkHandle.DocumentId : "spreadsheet_" + Guid.NewGuid().ToString();
                        // expirationTime is in minutes: 5 gives 300 seconds of sliding expiry. 0
                        // gives the CacheData default of 120 seconds sliding with a 60-second
                        // absolute cap.
                        Instance.CacheData(sessionData, documentId, expirationTime * 60);
                        chunkResponse.Add("documentId", documentId);
                    }

                    result = JsonConvert.SerializeObject(chunkResponse);
                }
            }
            else
            {
                if (cache != null)
                {
                    // The typed lookup succeeds because the value stored above is the sessionData
                    // dictionary.
                    bool isPresentInCache = cache.TryGetValue(chunkHandle.DocumentId, out Dictionary<string, object> responseMeta);
                    if (isPresentInCache)
                    {
                        byte[] chunk = responseMeta["chunk"] as byte[];
                        // The buffer is always ChunkSize bytes long. Example: 2,500 cached bytes,
                        // ChunkSize 1000 and CurrentChunk 2000 copy bytes 2000..2499; the last 500
                        // bytes of the buffer stay zero, and currentChunk is returned as 2499.
                        byte[] chunkByte = new byte[(int)chunkHandle.ChunkSize];
                        int j = 0;
                        int currentIndex = 0;
                        for (int i = chunkHandle.CurrentChunk; i < chunkHandle.CurrentChunk + chunkHandle.ChunkSize; i++)
                        {
                            if (i < chunk.Length)
                            {
                                chunkByte[j] = chunk[i];
                                j++;
                                // Holds the last index copied, inclusive. If CurrentChunk is
                                // already past the end, nothing is copied and it stays 0.
                                currentIndex = i;
                            }
                            else
                            {
                                break;
                            }
                        }

                        var chunkByteResult = new Dictionary<string, object>();
                        chunkByteResult.Add("chunk", chunkByte);
                        chunkByteResult.Add("startIndex", chunkHandle.CurrentChunk);
                        chunkByteResult.Add("currentChunk", currentIndex);
                        // LoopIndex is echoed back unchanged.
                        chunkByteResult.Add("loopIndex", chunkHandle.LoopIndex);
                        result = JsonConvert.SerializeObject(chunkByteResult);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// To convert Excel to JSON format.
        /// </summary>
        /// <param name="openRequest">OpenRequest.</param>
        /// <returns>JSONResult response.</returns>
        internal static string Load(OpenRequest openRequest)
        {
            // Same as the one-argument Open except that it keeps workbook and the importer, so a
            // later sheet-password request can use the loaded workbook. The chunked Open loads
            // through this method.
            string result = string.Empty;
            if (openRequest != null)
            {
                lock (s_lock)
                {
                    result = Instance.ProcessRequest(openRequest);
                }
            }

            return result;
        }

        /// <summary>
        /// To convert Excel to JSON format
        /// </summary>
        /// <param name="openRequest">OpenRequest</param>
        /// <returns>JSONResult response.</returns>
        internal string LoadRequest(OpenRequest openRequest)
        {
            // Instance form of Load; it locks the same static object, so it is serialized with the
            // static paths.
            string result = string.Empty;
            if (openRequest != null)
            {
                lock (s_lock)
                {
                    result = ProcessRequest(openRequest);
                }
            }

            return result;
        }

        internal string ProcessRequest(OpenRequest openRequest)
        {
            // Checked in order: a Guid resumes a cached request before any password or file is
            // looked at.
            if (openRequest.Guid != null) return ProcessWithGuid(openRequest);
            else if (openRequest.SheetPassword != null)
            {
                try
                {
                    // SheetIndex is applied to the workbook from an earlier load. Any exception
                    // here, including a wrong password or a bad index, is reported as
                    // InCorrectSheetPassword.
                    var currentSheet = workbook.Worksheets[openRequest.SheetIndex];
                    currentSheet.Unprotect(openRequest.SheetPassword);
                    return this.SerializeAlertMessage("{\"Workbook\": \"CorrectSheetPassword\"}");
                }
                catch
                {
                    return this.SerializeAlertMessage("{\"Workbook\": \"InCorrectSheetPassword\"}");
                }
            }
            else
            {
                var count = 1;
                bool isFormFile = false;
                Stream memStream = new MemoryStream();
                bool urlOpen = false;
                IFormFile requestFile = null;
                string reqFileType = "";
                string fileUrl = "";
                // File is untyped. A string array is read as a path or URL, but only when its
                // first element contains '/' or '\'. Any other value is treated as an uploaded
                // IFormFile. A string array without a separator sets neither flag and gets the
                // bare "UnsupportedFile" text below, which is not JSON-serialized.
                if (openRequest.File.GetType().ToString() == "System.String[]")
                {
                    var fileArray = (string[])openRequest.File;
                    if (fileArray[0].Contains("/") || fileArray[0].Contains("\\"))
                    {
                        urlOpen = true;
                        fileUrl = fileArray[0];
                    }
                }
                else
                {
                    isFormFile = true;
                    requestFile = openRequest.File as IFormFile;
                }

                long formFileLength = 0;
                if (count == 1)
                {
                    var excelExtensionXlsx = "xlsx";
                    var excelExtensionXLS = "xls";
                    var excelExtensionCSV = "csv";
                    var excelExtensionXLSM = "xlsm";
                    var excelExtensionXLSB = "xlsb";
                    var unsupportedFile = "UnsupportedFile";
                    if (urlOpen)
                    {
                        try
                        {
                            // GetResponse sizes the buffer to the whole downloaded content, so the
                            // copy loop normally finishes in one read.
                            this.GetResponse(new Uri(fileUrl));
                            var inStream = this.stream;
                            int bytesRead;
                            byte[] buffer = this.bytearray;
                            formFileLength = this.stream.Length;
                            while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memStream.Write(buffer, 0, bytesRead);
                            }

                            memStream.Position = 0;
                            // The type comes from the text after the last '.', matched
                            // case-sensitively. A URL whose extension is not listed, such as one
                            // ending in "/report", is opened as xlsx.
                            string fileExtension = fileUrl.Split('.').Last();
                            if (fileExtension == excelExtensionXlsx || fileExtension == excelExtensionXLS || fileExtension == excelExtensionCSV || fileExtension == excelExtensionXLSM || fileExtension == excelExtensionXLSB)
                                reqFileType = fileExtension;
                            else if (string.IsNullOrEmpty(reqFileType))
                                reqFileType = excelExtensionXlsx;
                        }
                        catch
                        {
                            // Any failure while downloading or copying is reported as InvalidUrl.
                            return this.SerializeAlertMessage("{\"Workbook\": \"InvalidUrl\"}");
                        }
                    }
                    else if (isFormFile)
                    {
                        memStream = requestFile.OpenReadStream();
                        if (string.IsNullOrEmpty(reqFileType))
                        {
                            // For uploads the type comes from the extension of the client's file
                            // name.
                            reqFileType = requestFile.FileName.Split(new char[] { '.' }).Last();
                        }
                    }
                    else
                    {
                        return unsupportedFile;
                    }

                    try
                    {
                        // Compared in lower case, so "DATA.XLSX" is accepted here.
                        if (reqFileType.ToLower() == excelExtensionXlsx || reqFileType.ToLower() == excelExtensionXLS || reqFileType.ToLower() == excelExtensionCSV || reqFileType.ToLower() == excelExtensionXLSM || reqFileType.ToLower() == excelExtensionXLSB)
                        {
                            // The size check runs only when a positive limit is set. A download's
                            // length comes from the fetched stream, and an upload's length from
                            // the form file.
                            if (openRequest.ThresholdLimit.MaximumFileSize > 0)
                            {
                                if (!urlOpen)
                                {
                                    formFileLength = requestFile.Length;
                                }

                                if (formFileLength > openRequest.ThresholdLimit.MaximumFileSize)
                                {
                                    IDictionary<string, object> data = new Dictionary<string, object>();
                                    data.Add("FileFormat", reqFileType);
                                    // The oversized file is not opened. Its bytes and type are
                                    // cached under a new GUID, which ProcessWithGuid later reads
                                    // when the client asks to open it anyway. With the default
                                    // cache options the entry lasts at most 60 seconds.
                                    MemoryStream processStream = new MemoryStream();
                                    memStream.CopyTo(processStream);
                                    byte[] bytes = processStream.ToArray();
                                    data.Add("StreamData", bytes);
                                    string key_guid = CacheData(data);
                                    string fileSizeLimitExceeded = "{\"Workbook\": \"FileSizeLimitExceeded\", \"Guid\": \"" + key_guid + "\"}";
                                    return this.SerializeAlertMessage(fileSizeLimitExceeded);
                                }
                            }

                            return CreateWorkbook(memStream, openRequest, reqFileType);
                        }
                        else
                        {
                            return this.SerializeAlertMessage("{\"Workbook\": \"UnsupportedFile\"}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Open failures are told apart only by their exception message.
                        return this.CreateWorkbookCatch(ex.Message);
                    }
                }
                else return string.Empty;
            }
        }

        private string CreateWorkbookCatch(string message)
        {
            // Matches XlsIO's exact message for a protected workbook; every other message becomes
            // UnsupportedFile.
            switch (message)
            {
                case "Workbook is protected and password wasn't specified.":
                    return this.SerializeAlertMessage("{\"Workbook\": \"NeedPassword\"}");
                default:
                    return this.SerializeAlertMessage("{\"Workbook\": \"UnsupportedFile\"}");
            }
        }

        /// <summary>
        /// Runs only when File is an IFormFile whose FileName equals the Guid; its ContentType
        /// carries the client's choice. A ContentType containing "cancel" or "no" drops the cached
        /// entry. "filesizelimitexceeded" opens the cached bytes. Anything else resumes a cached
        /// workbook. Every path except a successful open returns an empty string.
        /// </summary>
        private string ProcessWithGuid(OpenRequest openRequest)
        {
            IFormFile requestFile = openRequest.File as IFormFile;
            if (requestFile != null && requestFile.FileName == openRequest.Guid)
            {
                if (requestFile.ContentType.Contains("cancel") || requestFile.ContentType.Contains("no"))
                {
                    _cache.Remove(openRequest.Guid);
                }
                else if (requestFile.ContentType.Contains("filesizelimitexceeded"))
                {
                    // The entry is read and then removed, so each GUID can be resumed once.
                    IDictionary<string, object> data = (IDictionary<string, object>)_cache.Get(openRequest.Guid);
                    _cache.Remove(openRequest.Guid);
                    if (data != null)
                    {
                        Stream memStream = null;
                        object streamObj;
                        string fileType = null;
                        object fileTypeObj;
                        if (data.TryGetValue("StreamData", out streamObj))
                        {
                            memStream = new MemoryStream((byte[])streamObj);
                        }
                        if (data.TryGetValue("FileFormat", out fileTypeObj)) fileType = (string)fileTypeObj;
                        if (memStream != null && fileType != null)
                        {
                            try
                            {
                                return CreateWorkbook(memStream, openRequest, fileType);
                            }
                            catch (Exception ex)
                            {
                                return CreateWorkbookCatch(ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    // A workbook cached after a DataLimitExceeded or ExternalWorkbook alert is
                    // serialized directly, skipping the limit checks. A missing entry leaves
                    // workbook null and returns empty.
                    workbook = (IWorkbook)_cache.Get<object>(openRequest.Guid);
                    _cache.Remove(openRequest.Guid);
                    if (workbook != null)
                    {
                        return SpreadSheetImport.ProcessWorkBook(workbook, openRequest);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// CSV is split on the current culture's list separator, for example ',' under en-US. Any
        /// other type whose name lacks "xlsx" opens as Excel97to2003, which includes xls, xlsm and
        /// xlsb.
        /// </summary>
        private string CreateWorkbook(Stream memStream, OpenRequest openRequest, string reqFileType)
        {
            ExcelEngine excelEngine = new ExcelEngine();

            if (reqFileType.ToLower() == "csv")
            {
                excelEngine.Excel.Application.DefaultVersion = ExcelVersion.Excel2016;
                workbook = excelEngine.Excel.Workbooks.Open(memStream, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            }
            else
            {
                excelEngine.Excel.Application.DefaultVersion = reqFileType.IndexOf("xlsx", StringComparison.Ordinal) == -1 ? ExcelVersion.Excel97to2003 : ExcelVersion.Excel2013;

                if (!string.IsNullOrEmpty(openRequest.Password))
                {
                    try
                    {
                        // A wrong password closes the stream, disposes the engine and returns
                        // InCorrectPassword instead of throwing.
                        workbook = excelEngine.Excel.Workbooks.Open(memStream, ExcelParseOptions.Default, true, openRequest.Password);
                    }
                    catch
                    {
                        memStream.Close();
                        excelEngine.Dispose();
                        return this.SerializeAlertMessage("{\"Workbook\": \"InCorrectPassword\"}");
                    }
                }
                else
                {
                    // A protected workbook opened without a password throws here, and
                    // ProcessRequest maps that exception to NeedPassword.
                    workbook = excelEngine.Excel.Workbooks.Open(memStream, ExcelOpenType.Automatic);
                }
            }

            memStream.Close();

            return ProcessWorkbook(workbook, openRequest, excelEngine);
        }

        private string ProcessWorkbook(IWorkbook workbook, OpenRequest openRequest, ExcelEngine excelEngine)
        {
            // Each sheet's LastRow × LastColumn is taken from a shared budget, and the check is
            // skipped for resumed (Guid) requests or a limit of 0 or less. Example with a limit of
            // 1,000,000: a 500×100 sheet leaves 950,000, then a 2000×500 sheet (1,000,000) exceeds
            // it and returns DataLimitExceeded.
            var totalLimit = openRequest.ThresholdLimit.MaximumDataLimit;
            var worksheetCount = openRequest.Guid == null && totalLimit > 0 ? workbook.Worksheets.Count : 0;
            for (int i = 0; i < worksheetCount; i++)
            {
                IRange range = workbook.Worksheets[i].UsedRange;
                // Multiplying as long keeps large used ranges from overflowing int.
                long currentSheetCell = (long)range.LastRow * range.LastColumn;
                if (currentSheetCell > totalLimit)
                {
                    // The open workbook is cached and the engine is left undisposed, because the
                    // workbook is still used when the request is resumed.
                    string key = CacheData(workbook);
                    return this.SerializeAlertMessage("{\"Workbook\": \"DataLimitExceeded\", \"Guid\": \"" + key + "\"}");
                }
                else
                {
                    totalLimit = totalLimit - currentSheetCell;
                }
            }

            if (!openRequest.AllowExternalWorkbook)
            {
                if ((workbook as Syncfusion.XlsIO.Implementation.WorkbookImpl).ExternWorkbooks.Count > 0)
                {
                    string key = CacheData(workbook);
                    return this.SerializeAlertMessage("{\"Workbook\": \"ExternalWorkbook\", \"Guid\": \"" + key + "\"}");
                }
             }

            // The engine is disposed only after SheetOpen has finished reading the workbook.
            string jsonData = SpreadSheetImport.ProcessWorkBook(workbook, openRequest);
            excelEngine.Dispose();
            return jsonData;
        }

        internal void GetResponse(Uri url)
        {
            // Uses the handler from CollaborativeEditingHandler.CreateImageHandler; .Result blocks
            // the calling thread until the whole body has been read.
            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient(CollaborativeEditingHandler.CreateImageHandler()))
            using (System.Net.Http.HttpResponseMessage getMessage = httpClient.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result)
            {
                this.stream = new MemoryStream(getMessage.Content.ReadAsByteArrayAsync().Result);
                // A copy buffer the same size as the content, read by the URL branch of
                // ProcessRequest.
                this.bytearray = new byte[stream.Length];
            }
        }

        /// <summary>
        /// With no sliding value given, entries get 120 seconds sliding and 60 seconds absolute, so
        /// they end within 60 seconds. A given value sets sliding expiry only, with no absolute
        /// cap.
        /// </summary>
        private string CacheData(object data, string guid = "", int slidingExpiration = 0)
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }

            // Use sliding expiration to determine how long a cache entry can be inactive.
            MemoryCacheEntryOptions cacheExpirationOptions;
            if (slidingExpiration != 0)
                cacheExpirationOptions = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromSeconds(slidingExpiration));
            else
                cacheExpirationOptions = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromSeconds(120)).SetAbsoluteExpiration(TimeSpan.FromSeconds(60));

            _cache.Set(guid, data, cacheExpirationOptions);
            return guid;
        }

        private string SerializeAlertMessage(string alertMessage)
        {
            // Serializing a string wraps the JSON text as a JSON string literal with escaped
            // quotes, so the response is a JSON string that contains JSON.
            return System.Text.Json.JsonSerializer.Serialize(alertMessage);
        }

        /// <summary>
        /// Save the Workbook in the given format.
        /// </summary>
        /// <param name="saveSettings">SaveSettings.</param>
        /// <returns>Returns the Workbook in the specified format.</returns>
        public static FileStreamResult Save(SaveSettings saveSettings)
        {
            // A SaveHelper is built from the settings and does the save.
            SaveHelper saveHelper = null;
            if (saveSettings != null)
            {
                saveHelper = new SaveHelper(saveSettings);
            }
            return saveHelper.Save();
        }

        /// <summary>
        /// Save the Workbook in the given format.
        /// </summary>
        /// <param name="saveSettings">SaveSettings.</param>
        /// <returns>Returns the Workbook in the specified format.</returns>
        public static T Save<T>(SaveSettings saveSettings)
        {
            // The result depends on T: string gives Base64 text, Stream and MemoryStream both come
            // from SaveAsStream, and FileStreamResult comes from Save. For MemoryStream the
            // as-cast gives null when the stream is another type. Any other T gets the null
            // default.
            dynamic result = null;
            SaveHelper saveHelper = null;
            if (saveSettings != null)
            {
                saveHelper = new SaveHelper(saveSettings);
            }
            if (typeof(T).Equals(typeof(string)))
            {
                result = saveHelper.SaveAsBase64();
            }
            if (typeof(T).Equals(typeof(Stream)))
            {
                result = saveHelper.SaveAsStream();
            }
            if (typeof(T).Equals(typeof(MemoryStream)))
            {
                result = saveHelper.SaveAsStream() as MemoryStream;
            }
            if (typeof(T).Equals(typeof(FileStreamResult)))
            {
                result = saveHelper.Save();
            }
            return result;
        }
    }
}
