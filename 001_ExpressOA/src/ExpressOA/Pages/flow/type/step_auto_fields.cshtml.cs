/*
 * Lets a user choose, for one step of a flow, which fields of the flow's first three forms are
 * filled in automatically. Both handlers call Load first, which sets the flow and step names or a
 * not-found message and returns null to stop. GET then builds three option lists from the step's
 * stored auto_item value. POST joins the three posted selections into one string, saves it on the
 * step and rebuilds the lists from that saved string.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class step_auto_fieldsModel : PageModel
{
    private readonly IStringLocalizer<step_auto_fieldsModel> _stringLocalizer;
    public step_auto_fieldsModel(IStringLocalizer<step_auto_fieldsModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// flow_id, id and graph bind on GET as well as POST, so the same query values identify the
    /// step for both handlers.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    [BindProperty(Name = "graph", SupportsGet = true)]
    public string strGraph { get; set; }

    int intSelectTime;
    int intClsSelected;
    string strUsleId;
    public string strFlowName;
    public string strPrcsId;
    public string strPrcsName;
    List<SelectListItem> clsSelectList;
    List<SelectListItem> clsSelectedList;
    List<SelectListItem> clsDescList;
    /// <summary>
    /// These lists are bound on POST, but Options overwrites all three before the page renders, so
    /// posted values never survive here.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listAutoItem { get; set; }
    [BindProperty]
    public List<SelectListItem> listAutoItem2 { get; set; }
    [BindProperty]
    public List<SelectListItem> listAutoItem3 { get; set; }
    List<string> arrItems;
    List<string> arrRole;
    List<string> arrReadonly;
    /// <summary>
    /// Checked field values for forms 1, 2 and 3. Join combines them in that order, and Section
    /// reads them back by position 0, 1 and 2, so the order must not change.
    /// </summary>
    [BindProperty]
    public List<string> AutoItem { get; set; }
    [BindProperty]
    public List<string> AutoItem2 { get; set; }
    [BindProperty]
    public List<string> AutoItem3 { get; set; }
    public string strFormName;
    public string strFormName2;
    public string strFormName3;
    public string strMessage;

    public void OnGet()
    {
        System.Data.DataRow drowProcess = Load();
        if (drowProcess != null)
        {
            Options(drowProcess["auto_item"].ToString());
        }
    }

    public void OnPost()
    {
        System.Data.DataRow drowProcess = Load();
        if (drowProcess == null)
        {
            return;
        }
        // 表单 1-3 中自动赋值的字段
        Brasator.FlowCore.FlowProcessData data = ExpressOA.Code.FlowTypeService.ToFlowProcessData(drowProcess);
        data.AutoItem = ExpressOA.Code.FlowFormItems.Join(AutoItem, AutoItem2, AutoItem3);
        Brasator.FlowCore.FlowProcessDao.SetAutoItem(data);
        // The lists are rebuilt from the joined string just saved rather than from the raw post,
        // so the checks show what was stored.
        Options(data.AutoItem);
        strMessage = _stringLocalizer["workflow.step_auto_fields.saved"];
    }

    /// <summary>
    /// 流程与步骤的名称、表单名称；没有该步骤时给出提示并返回 null
    /// </summary>
    private System.Data.DataRow Load()
    {
        System.Data.DataRow drowFlow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
        // The step is looked up by flow id and process id together, so a process id from another
        // flow gives the not-found result.
        System.Data.DataRow drowProcess = ExpressOA.Code.FlowTypeService.GetProcessRow(intFlowId, intProcessId);
        if (drowFlow == null || drowProcess == null)
        {
            strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
            return null;
        }
        strFlowName = drowFlow["flow_name"].ToString();
        strPrcsId = drowProcess["prcs_id"].ToString();
        strPrcsName = drowProcess["prcs_name"].ToString();
        return drowProcess;
    }

    /// <summary>
    /// 表单 1-3 的字段选项，已设为自动赋值的打勾
    /// </summary>
    private void Options(string strAutoItem)
    {
        // The result is indexed at 0, 1 and 2 directly, so it must have at least three entries. A
        // null entry leaves that form's name null through ?. below.
        Brasator.FlowCore.FlowFormData[] arrForm = ExpressOA.Code.FlowFormItems.FormsOfFlow(intFlowId);
        strFormName = arrForm[0]?.FormName;
        strFormName2 = arrForm[1]?.FormName;
        strFormName3 = arrForm[2]?.FormName;
        // Section(strAutoItem, n) takes the part of the stored string for form n+1, and Options
        // uses it to choose which of that form's fields are checked.
        listAutoItem = ExpressOA.Code.FlowFormItems.Options(arrForm[0], ExpressOA.Code.FlowFormItems.Section(strAutoItem, 0));
        listAutoItem2 = ExpressOA.Code.FlowFormItems.Options(arrForm[1], ExpressOA.Code.FlowFormItems.Section(strAutoItem, 1));
        listAutoItem3 = ExpressOA.Code.FlowFormItems.Options(arrForm[2], ExpressOA.Code.FlowFormItems.Section(strAutoItem, 2));
    }
}
