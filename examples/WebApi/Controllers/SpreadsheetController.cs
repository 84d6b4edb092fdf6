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
        /// POST /Open: the posted file (or a "file" URL) and the other OpenRequest fields, as a multipart form.
        /// </summary>
        [HttpPost("Open")]
        public IActionResult Open([FromForm] OpenRequest openRequest)
        {
            openRequest.File = Request.Form.Files.Count > 0 ? Request.Form.Files[0] : Request.Form["file"].ToArray();
            return Content(Workbook.Open(openRequest), "application/json");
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
