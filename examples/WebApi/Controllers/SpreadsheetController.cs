using Microsoft.AspNetCore.Mvc;
using Syncfusion.EJ2.Spreadsheet;

namespace WebApi.Controllers
{
    /// <summary>
    /// Opens an uploaded file as the spreadsheet's JSON and saves the spreadsheet's JSON as a file.
    /// </summary>
    [ApiController]
    [Route("")]
    public class SpreadsheetController : ControllerBase
    {
        /// <summary>
        /// POST /Open: the posted file (or a "file" URL) and the other OpenRequest fields, as a multipart form. The opened
        /// workbook and the chunks of its JSON stay cached, so that a later sheet-password check (SheetPassword and
        /// SheetIndex) or chunk request (ChunkPayload) is answered from them.
        /// </summary>
        [HttpPost("Open")]
        public IActionResult Open([FromForm] OpenRequest openRequest)
        {
            openRequest.File = Request.Form.Files.Count > 0 ? Request.Form.Files[0] : Request.Form.ContainsKey("file") ? Request.Form["file"].ToArray() : null;
            return Content(Workbook.Open(openRequest, 10), "application/json");
        }

        /// <summary>
        /// POST /Save: the SaveSettings fields as a form; returns the saved file.
        /// </summary>
        [HttpPost("Save")]
        public IActionResult Save([FromForm] SaveSettings saveSettings)
        {
            return Workbook.Save(saveSettings);
        }
    }
}
