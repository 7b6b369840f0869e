using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Data;
using ExpressOA.Code;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// 设计器-保存步骤流程的坐标信息
    /// </summary>
    [Authorize]
    public class designer_save_layoutModel : PageModel
    {
        /// <summary>
        /// The layout page carries no server logic in OnGet.
        /// </summary>
        public void OnGet()
        {
        }
    }
}
