/*
 * Edits which fields of a flow's forms appear as title-bar items. Both handlers first look up the
 * flow by flow_id through ShowFlow and stop with a message if it does not exist. POST joins the
 * three bound selections into one string, saves it with UpdateTitleItem and rebuilds the options
 * from that same string, so the page shows exactly what was stored. Options reads sections 0, 1
 * and 2 of the stored string for forms 1, 2 and 3.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.type;

#nullable disable
/// <summary>
/// 流程定义（O_TYPE）
/// </summary>
[Authorize]

public class type_set_title_fieldsModel : PageModel
{
    private readonly IStringLocalizer<type_set_title_fieldsModel> _stringLocalizer;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public type_set_title_fieldsModel(IStringLocalizer<type_set_title_fieldsModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    //传递变量
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }//数据库ID

    public string strFlowName; //流程名称
    public string strSortId { get; set; }//当前流程排序号，用于取得缺省的子流程显示的表单
    [BindProperty]
    public List<SelectListItem> listTitleItem { get; set; }
    [BindProperty]
    public List<SelectListItem> listTitleItem2 { get; set; }
    [BindProperty]
    public List<SelectListItem> listTitleItem3 { get; set; }
    /// <summary>
    /// 绑定当前表单的标题栏项目
    /// </summary>
    [BindProperty]
    public List<string> TitleItem { get; set; }
    /// <summary>
    /// 绑定被套印表单1的标题栏项目
    /// </summary>
    [BindProperty]
    public List<string> TitleItem2 { get; set; }
    /// <summary>
    /// 绑定被套印表单2的标题栏项目
    /// </summary>
    [BindProperty]
    public List<string> TitleItem3 { get; set; }

    public string strFormName;
    public string strFormName2;

    public string strFormName3;

    public string strMessage;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
    {
        if (ShowFlow(out System.Data.DataRow drow))
        {
            // A DBNull title_item becomes an empty string through ToString, so a flow without
            // saved items gets options with nothing checked.
            Options(drow["title_item"].ToString());
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPost()
    {
        // 保存标题栏字段
        if (ShowFlow(out System.Data.DataRow drow))
        {
            // The argument order must match the section indexes 0, 1 and 2 that Options reads back
            // for forms 1, 2 and 3.
            string strTitleItem = ExpressOA.Code.FlowFormItems.Join(TitleItem, TitleItem2, TitleItem3);
            Brasator.FlowCore.FlowTypeDao.UpdateTitleItem(intFlowId, strTitleItem);
            Options(strTitleItem);
            strMessage = _stringLocalizer["flow.set_title_fields.saved"];
        }
    }

    /// <summary>
    /// 流程名称与分类；没有该流程时给出提示并返回 false
    /// </summary>
    private bool ShowFlow(out System.Data.DataRow drow)
    {
        // A null row here stops both handlers, so nothing is saved for an unknown flow_id.
        drow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
        if (drow == null)
        {
            strMessage = _stringLocalizer["be.be_type_not_exist"];
            return false;
        }
        strFlowName = drow["flow_name"].ToString();
        strSortId = drow["sort_id"].ToString();
        return true;
    }

    /// <summary>
    /// 表单 1-3 的字段选项，已选为标题栏的打勾
    /// </summary>
    private void Options(string strTitleItem)
    {
        // The array is indexed at 0 to 2, so it must hold at least three entries. A null entry
        // gives a null form name through ?. and is passed to Options unchanged.
        Brasator.FlowCore.FlowFormData[] arrForm = ExpressOA.Code.FlowFormItems.FormsOfFlow(intFlowId);
        strFormName = arrForm[0]?.FormName;
        strFormName2 = arrForm[1]?.FormName;
        strFormName3 = arrForm[2]?.FormName;
        listTitleItem = ExpressOA.Code.FlowFormItems.Options(arrForm[0], ExpressOA.Code.FlowFormItems.Section(strTitleItem, 0));
        listTitleItem2 = ExpressOA.Code.FlowFormItems.Options(arrForm[1], ExpressOA.Code.FlowFormItems.Section(strTitleItem, 1));
        listTitleItem3 = ExpressOA.Code.FlowFormItems.Options(arrForm[2], ExpressOA.Code.FlowFormItems.Section(strTitleItem, 2));
    }
}
