/*
 * Deletes a flow step on GET, then removes that step's id from the comma-separated next-step lists
 * of the flow's remaining steps. A step not found under the given flow and id only sets a
 * not-found message. Each step whose list contained the id is saved again with only its next-step
 * value changed. A small id/text pair class follows.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class step_deleteModel : PageModel
{
    private readonly IStringLocalizer<step_deleteModel> _stringLocalizer;

    public step_deleteModel(IStringLocalizer<step_deleteModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    [BindProperty(Name = "graph", SupportsGet = true)]
    public string strGraph { get; set; }

    int intPrcsId;
    
    int intPrcsNext;
    
    string strLeavelStep;
    
    public string strMessage;

    public void OnGet()
    {
        // 删除步骤，并从其他步骤的下一步中去掉该步骤
        System.Data.DataRow drowProcess = ExpressOA.Code.FlowTypeService.GetProcessRow(intFlowId, intProcessId);
        if (drowProcess == null)
        {
            strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
            return;
        }
        intPrcsId = intProcessId;
        Brasator.FlowCore.FlowProcessDao.Delete(Convert.ToInt32(drowProcess["process_id"]));
        // The rows are read after the delete, so the deleted step itself is not rewritten.
        foreach (System.Data.DataRow drowNext in Brasator.FlowCore.FlowProcessDao.SelectByFlowId(intFlowId).Rows)
        {
            // prcs_to holds ids separated by commas. Trimming and dropping empty parts turns "3,
            // 5,,7" into 3, 5 and 7.
            string[] arrPrcsTo = drowNext["prcs_to"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Ids are compared as exact strings, so 5 matches "5" but not "05".
            if (arrPrcsTo.Contains(intPrcsId.ToString()))
            {
                // Every copy of the id is removed and the rest are rejoined without spaces.
                // Deleting 5 from "3, 5,7" gives "3,7".
                strLeavelStep = string.Join(",", arrPrcsTo.Where(x => x != intPrcsId.ToString()));
                // Data starts from this other step's row, so SetBase writes back its stored values
                // with only PrcsTo replaced. Steps not pointing at the deleted step are not
                // written.
                Brasator.FlowCore.FlowProcessData data = ExpressOA.Code.FlowTypeService.ToFlowProcessData(drowNext);
                data.PrcsTo = strLeavelStep;
                Brasator.FlowCore.FlowProcessDao.SetBase(data);
            }
        }
        strMessage = _stringLocalizer["workflow.step_delete.deleted"];
    }
}

public class FormItemId
{
    public int Id { get; set; }
    public string Text { get; set; }
}
