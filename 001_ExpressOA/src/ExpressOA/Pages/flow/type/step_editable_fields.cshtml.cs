using ExpressOA.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using System.Data.Common;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Primitives;
using System.Web;
using AspNetCoreGeneratedDocument;
using ExpressOA.Common;
using System.Collections.Generic;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// Every handler here requires an authenticated user; anonymous requests are challenged before
/// OnGet or OnPost runs.
/// </summary>
[Authorize]
public class step_editable_fieldsModel : PageModel
{
    private readonly IStringLocalizer<step_editable_fieldsModel> _stringLocalizer;

    public step_editable_fieldsModel(IStringLocalizer<step_editable_fieldsModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// SupportsGet lets query-string values bind on GET as well as POST; a missing or non-numeric
    /// value leaves 0.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }
    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }
    /// <summary>
    /// Bound on GET too; an absent "graph" value leaves this null.
    /// </summary>
    [BindProperty(Name = "graph", SupportsGet =true)]
    public string strGraph { get; set; }

    public string strFlowName;
    public string strPrcsId;
    public string strPrcsName;
    /// <summary>
    /// Bound on POST only, so on GET these switches keep their default of true until a post
    /// supplies values.
    /// </summary>
    [BindProperty]
    public bool isAttachPrivNew { get; set; } = true;//附件权限，是否允许上传新附件
    [BindProperty]
    public bool isAttachPrivDelete { get; set; } = true;//附件权限，是否允许删除新附件
    [BindProperty]//是否可编辑
    public bool isForm { get; set; } = true;
    [BindProperty]//是否可编辑
    public bool isForm2 { get; set; } = true;
    [BindProperty]//是否可编辑
    public bool isForm3 { get; set; } = true;
    [BindProperty]//是否可编辑
    public bool isSignature { get; set; } = true;
    [BindProperty]//是否可编辑
    public bool isAttach { get; set; } = true;
    [BindProperty]//是否可编辑
    public bool isComment { get; set; } = true;
    [BindProperty]//是否可编辑
    public bool isDiagram { get; set; } = true;

    public string strFormName;
    public string strFormName2;
    public string strFormName3;
    public bool isWithESignature;
    /// <summary>
    /// Display options are not bound, so after a post they must be rebuilt before the page renders
    /// again.
    /// </summary>
    public List<SelectListItem> listFormItem { get;set; }
    public List<SelectListItem> listFormItem2 { get; set; }
    public List<SelectListItem> listFormItem3 { get; set; }
    /// <summary>
    /// Receives the values posted under the field name FormItem; the 2 and 3 variants do the same
    /// for the second and third forms.
    /// </summary>
    [BindProperty]
    public List<string> FormItem { get; set; }
    [BindProperty]
    public List<string> FormItem2 { get; set; }
    [BindProperty]
    public List<string> FormItem3 { get; set; }
    public List<SelectListItem> listFormHidden { get; set; }
    public List<SelectListItem> listFormHidden2 { get; set; }
    public List<SelectListItem> listFormHidden3 { get; set; }
    [BindProperty]
    public List<string> FormHidden { get; set; }
    [BindProperty]
    public List<string> FormHidden2 { get; set; }
    [BindProperty]
    public List<string> FormHidden3 { get; set; }
    public string strMessage;//向用户显示一些文字
    public void OnGet()
    {
    }
    public void OnPost()
    {
    }
}
