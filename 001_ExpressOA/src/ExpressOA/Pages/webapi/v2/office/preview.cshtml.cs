using ExpressOA.Base;
using ExpressOA.Code;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.webapi.v2.office
{
    /// <summary>
    /// This page shares the "webAPI" limiter policy with the other v2 endpoints, so they draw on
    /// the same configured limits.
    /// </summary>
    [EnableRateLimiting("webAPI")]
    public class previewModel : PageModel
    {
        private readonly IStringLocalizer _localizer;
        public previewModel(IStringLocalizerFactory factory)
        {
            _localizer = factory.Create(typeof(previewModel));
        }
        /// <summary>
        /// The "guid" query or route value binds on GET only because SupportsGet is set.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }
        string strTemp;
        public ActionResult OnGetAsync()
        {
            // 开放接口用登录 Cookie 认证；只给上传者本人和被允许的用户；限时地址（OpenWebAPI.PreSigned*）不需登录
            DataTable dtbPreSigned = new Brasator.FlowCore.OpenWebAPI().CheckPreSigned(strGuid, Request.Query["expires"], Request.Query["signature"])
                ? Brasator.FlowCore.Office.OfficeFilesDao.SelectByFileGuid(strGuid) : new DataTable();
            if (dtbPreSigned.Rows.Count > 0 && System.IO.File.Exists(Brasator.FlowCore.Office.OfficeStorage.GetFilePath(dtbPreSigned.Rows[0])))
            {
                string strFileName = dtbPreSigned.Rows[0]["name"].ToString();
                return PhysicalFile(Brasator.FlowCore.Office.OfficeStorage.GetFilePath(dtbPreSigned.Rows[0]), CommonBuilder.GetFileContentType(Path.GetExtension(strFileName)));
            }
            if (User.Identity?.IsAuthenticated != true)
            {
                return Unauthorized();
            }
            CommonBuilder commonBuilder = new(new HostConfig(HttpContext));
            DataTable dtb = commonBuilder.GetAttachmentInfoAsync(strGuid).GetAwaiter().GetResult();
            strTemp = commonBuilder.GetAttachmentPathAsync(strGuid).GetAwaiter().GetResult();
            if (dtb.Rows.Count == 0 || !System.IO.File.Exists(strTemp))
            {
                return NotFound(_localizer["Attachment info does not exist in database."].Value);
            }
            string strName = dtb.Rows[0]["name"].ToString();
            return PhysicalFile(strTemp, CommonBuilder.GetFileContentType(Path.GetExtension(strName)));
        }
    }
}
