using ExpressOA.Base;
using ExpressOA.Code;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.webapi.v2.flowfile
{
    /// <summary>
    /// Attachment downloads fall under the "webAPI" policy, so that name must match one registered
    /// at startup.
    /// </summary>
    [Authorize]
    [EnableRateLimiting("webAPI")]
    public class downloadModel : PageModel
    {
        private readonly IStringLocalizer _localizer;
        public downloadModel(IStringLocalizerFactory factory)
        {
            _localizer = factory.Create(typeof(downloadModel));
        }
        /// <summary>
        /// The identifier arrives as "guid" in the query; renaming it breaks existing download
        /// links.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }
        string strTemp;
        public ActionResult OnGetAsync()
        {
            // 流程附件：只给页面已向其显示过该文件（或其附件组）的用户
            DataTable dtb = FlowFilesDao.SelectByFileGuid(strGuid);
            if (dtb.Rows.Count == 0)
            {
                return NotFound(_localizer["Attachment info does not exist in database."].Value);
            }
            if (!WorkflowFileAccessId.Contains(User.Identity.Name, strGuid) && !WorkflowFileAccessId.Contains(User.Identity.Name, Convert.ToString(dtb.Rows[0]["attachment_id"])))
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }
            string strName = Convert.ToString(dtb.Rows[0]["name"]);
            strTemp = Path.Combine(WorkflowStorage.GetSavedPath(strGuid), strName);
            if (!System.IO.File.Exists(strTemp))
            {
                return NotFound(_localizer["Attachment info does not exist in database."].Value);
            }
            return PhysicalFile(strTemp, CommonBuilder.GetFileContentType(Path.GetExtension(strName)), strName);
        }
    }
}
