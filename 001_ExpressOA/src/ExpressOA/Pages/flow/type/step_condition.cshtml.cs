/*
 * Edits the entry and exit conditions of a flow step and their formulas. Load runs first in both
 * handlers. It sets the flow and step names and the field list usable in conditions, or sets a
 * not-found message and returns null. GET fills the four condition strings from the step row. POST
 * copies the four posted strings onto data built from the stored row and saves them with
 * SetCondition.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class step_conditionModel : PageModel
{
    private readonly IStringLocalizer<step_conditionModel> _stringLocalizer;

    public step_conditionModel(IStringLocalizer<step_conditionModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    [BindProperty(Name = "graph", SupportsGet = true)]
    public string strGraph { get; set; }
    
    public string strFlowName;
    
    public string strPrcsId;
    
    public string strPrcsName;

    [BindProperty]
    public string strItemName { get; set; }
    
    int intSelectTime;
    
    int intSelectedRow;
    
    string strRole;
    
    string strReadonly;
    
    List<SelectListItem> clsSelectList;

    [BindProperty]
    public List<SelectListItem> listItemName { get; set; }

    /// <summary>
    /// The four condition strings bind on POST only, with no SupportsGet, so on GET their values
    /// come solely from the row in OnGet.
    /// </summary>
    [BindProperty]
    public string strConditionIn { get; set; }

    [BindProperty]
    public string strConditionOut { get; set; }

    [BindProperty]
    public string strConditionInFormula { get; set; }

    [BindProperty]
    public string strConditionOutFormula { get; set; }

    private string strConditionInDelete;
    
    private string strConditionOutDelete;
    
    private string strConditionInOp;
    
    private string strConditionOutOp;

    public string strMessage;

    public void OnGet()
    {
        System.Data.DataRow drowProcess = Load();
        if (drowProcess != null)
        {
            // A DBNull column gives an empty string through ToString, so a step with no condition
            // shows an empty box.
            strConditionIn = drowProcess["condition_in"].ToString();
            strConditionOut = drowProcess["condition_out"].ToString();
            strConditionInFormula = drowProcess["condition_in_formula"].ToString();
            strConditionOutFormula = drowProcess["condition_out_formula"].ToString();
        }
    }

    public void OnPost()
    {
        System.Data.DataRow drowProcess = Load();
        if (drowProcess == null)
        {
            return;
        }
        // 转入条件、转出条件及其公式
        Brasator.FlowCore.FlowProcessData data = ExpressOA.Code.FlowTypeService.ToFlowProcessData(drowProcess);
        data.ConditionIn = strConditionIn;
        data.ConditionOut = strConditionOut;
        data.ConditionInFormula = strConditionInFormula;
        data.ConditionOutFormula = strConditionOutFormula;
        Brasator.FlowCore.FlowProcessDao.SetCondition(data);
        strMessage = _stringLocalizer["workflow.step_condition.saved"];
    }

    /// <summary>
    /// 流程与步骤的名称、表单 1-3 的字段（条件中可用）；没有该步骤时给出提示并返回 null
    /// </summary>
    private System.Data.DataRow Load()
    {
        System.Data.DataRow drowFlow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
        System.Data.DataRow drowProcess = ExpressOA.Code.FlowTypeService.GetProcessRow(intFlowId, intProcessId);
        if (drowFlow == null || drowProcess == null)
        {
            strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
            return null;
        }
        strFlowName = drowFlow["flow_name"].ToString();
        strPrcsId = drowProcess["prcs_id"].ToString();
        strPrcsName = drowProcess["prcs_name"].ToString();
        // Fields of every form of the flow are flattened into one list with no selection (null).
        // Because Load also runs on POST, the list is still available when the page renders after
        // saving.
        listItemName = ExpressOA.Code.FlowFormItems.FormsOfFlow(intFlowId).SelectMany(form => ExpressOA.Code.FlowFormItems.Options(form, null)).ToList();
        return drowProcess;
    }
}
