/*
 * Builds the mobile list of workflows the signed-in user may start. Rows from FlowTypeDao are
 * grouped by category name into a nested HTML list, with each flow linking to the create page by
 * its id. A message is set when there are none.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text;
using System.Data;
using System.Text.Encodings.Web;
using Brasator.FlowCore;

namespace ZalvaDex.Pages.mobile.web.flow.create;

[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    public string strMenu;

    public string strNav;

    public string strFlowList;

    public StringBuilder sbFlowList = new();

    public string strMessage;

    /// <summary>
    /// 该用户可以新建的流程，按流程分类；每项链接到新建页面
    /// </summary>
    public void OnGet()
    {
        DataTable dtbFlow = FlowTypeDao.SelectAllWithNewPopedom(User.Identity.Name);
        strNav = "<a href=\"/mobile/web/flow/list/index\">待办工作</a>";
        sbFlowList.Append("<ul id=\"flows\">");
        // Groups keep the order in which each sort_name first appears in the rows, and a null
        // category becomes an empty heading.
        foreach (IGrouping<string, DataRow> sort in dtbFlow.Rows.Cast<DataRow>().GroupBy(dr => Convert.ToString(dr["sort_name"])))
        {
            sbFlowList.Append("<li class=\"sort\">" + HtmlEncoder.Default.Encode(sort.Key) + "<ul>");
            foreach (DataRow dr in sort)
                sbFlowList.Append("<li class=\"flow\"><a href=\"/mobile/web/flow/create/new?id=" + dr["flow_id"] + "\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["flow_name"])) + "</a></li>");
            sbFlowList.Append("</ul></li>");
        }
        strFlowList = sbFlowList.Append("</ul>").ToString();
        // The outer ul is emitted even when there are no rows, so the view shows the message next
        // to an empty list.
        if (dtbFlow.Rows.Count == 0)
            strMessage = "没有可以新建的流程";
    }
}
