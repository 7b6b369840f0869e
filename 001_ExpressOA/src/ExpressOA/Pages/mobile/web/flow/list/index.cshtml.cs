/*
 * Builds the signed-in user's to-do list. OnGet asks WorkflowCore.List for the user's runs in the
 * current UI culture and writes one list item per row linking to the handling page. It also sets
 * the item count, and a message when the list is empty. Names go through HtmlEncoder, and appLink
 * adds the path base to every link.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text;
using System.Data;
using System.Globalization;
using System.Text.Encodings.Web;
using Brasator.FlowCore;

namespace ZalvaDex.Pages.mobile.web.flow.list;

/// <summary>
/// Only signed-in users reach this list page.
/// </summary>
[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    public string strMenu;

    public string strCreateWork;
    public string strTotalItems;

    public string strListText;

    public StringBuilder sbListText = new();

    public string strMessage;

    /// <summary>
    /// 我的待办工作：每项链接到手机端办理页面
    /// </summary>
    public void OnGet()
    {
        DataTable dtb = WorkflowCore.List(User.Identity.Name, CultureInfo.CurrentUICulture.Name);
        strCreateWork = "<a id=\"create-work\" href=\"" + appLink("/mobile/web/flow/create/index") + "\">新建工作</a>";
        strTotalItems = dtb.Rows.Count.ToString();
        sbListText.Append("<ul id=\"todo\">");
        foreach (DataRow dr in dtb.Rows)
        {
            sbListText.Append("<li class=\"work\"><a href=\"" + appLink("/mobile/web/flow/list/get?id=" + dr["run_id"]) + "\">" + dr["run_id"] + " " + HtmlEncoder.Default.Encode(Convert.ToString(dr["run_name"]))
                + "</a> <span class=\"prcs-name\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["prcs_name"])) + "</span> <span class=\"begin-user\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["begin_user_name"])) + "</span></li>");
        }
        strListText = sbListText.Append("</ul>").ToString();
        if (dtb.Rows.Count == 0)
            strMessage = "暂无待办工作";
    }

    /// <summary>
    /// 手机端页面的链接（加上应用的路径前缀）
    /// </summary>
    public string appLink(string strLink)
    {
        // Example: PathBase "/oa" and "/mobile/web/flow/create/index" give
        // "/oa/mobile/web/flow/create/index", encoded for use inside an attribute.
        return HtmlEncoder.Default.Encode(Request.PathBase + strLink);
    }
}
