/*
 * Lets a signed-in user choose, for one step of a workflow, which fields of the flow's up to three
 * forms are writable or hidden, plus the step's attachment and section permissions and its comment
 * flag. Both handlers first call Load, which reads the flow and step rows and stops with a message
 * when either is missing. OnGet splits the stored attach_priv list into the bound flags and passes
 * the stored field strings to Options. OnPost rebuilds those strings and the permission list from
 * the posted values, saves them, then calls Options with the new strings so the page shows what
 * was just written.
 */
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
using System.Collections.Generic;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class step_editable_fieldsModel : PageModel
{
    /// <summary>
    /// Supplies the localized texts placed in strMessage by Load and OnPost.
    /// </summary>
    private readonly IStringLocalizer<step_editable_fieldsModel> _stringLocalizer;

    public step_editable_fieldsModel(IStringLocalizer<step_editable_fieldsModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// Flow and step ids are bound from the query on GET as well as POST, so the form must post
    /// back to the same URL for Load to find the same rows.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }
    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }
    [BindProperty(Name = "graph", SupportsGet =true)]
    public string strGraph { get; set; }

    public string strFlowName;
    public string strPrcsId;
    public string strPrcsName;
    /// <summary>
    /// The true defaults only last until OnGet overwrites every flag from attach_priv, or model
    /// binding fills them from the posted form.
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
    /// Filled only by Options, so they stay null when Load returns null and the handler stops
    /// early.
    /// </summary>
    public List<SelectListItem> listFormItem { get;set; }
    public List<SelectListItem> listFormItem2 { get; set; }
    public List<SelectListItem> listFormItem3 { get; set; }
    /// <summary>
    /// Posted checkbox values for each of the three forms, joined by FlowFormItems.Join into one
    /// stored string in form order.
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
        // Load has already set strMessage, so the page only shows the message and every option
        // list stays null.
        System.Data.DataRow drowProcess = Load();
        if (drowProcess == null)
        {
            return;
        }
        // 附件与各部分的权限：attach_priv 中列出的项为允许
        string[] arrPriv = drowProcess["attach_priv"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
        isAttachPrivNew = arrPriv.Contains("new");
        isAttachPrivDelete = arrPriv.Contains("delete");
        isForm = arrPriv.Contains("form");
        isForm2 = arrPriv.Contains("form2");
        isForm3 = arrPriv.Contains("form3");
        isSignature = arrPriv.Contains("signature");
        isAttach = arrPriv.Contains("attach");
        isDiagram = arrPriv.Contains("diagram");
        // The comment flag is kept in its own column, and only the text "1" turns it on.
        isComment = drowProcess["comment"].ToString() == "1";
        // The stored strings decide which options Options marks as checked.
        Options(drowProcess["prcs_item"].ToString(), drowProcess["hidden_item"].ToString());
    }
    public void OnPost()
    {
        // The row is reloaded so that ToFlowProcessData carries every column this page does not
        // edit into the data that is saved.
        System.Data.DataRow drowProcess = Load();
        if (drowProcess == null)
        {
            return;
        }
        // 可写字段 prcs_item、隐藏字段 hidden_item（表单 1-3），权限 attach_priv，会签意见 comment
        Brasator.FlowCore.FlowProcessData data = ExpressOA.Code.FlowTypeService.ToFlowProcessData(drowProcess);
        // The list order (form 1, 2, 3) has to match the indexes 0, 1, 2 that Options passes to
        // Section when it reads the string back.
        data.PrcsItem = ExpressOA.Code.FlowFormItems.Join(FormItem, FormItem2, FormItem3);
        data.HiddenItem = ExpressOA.Code.FlowFormItems.Join(FormHidden, FormHidden2, FormHidden3);
        List<string> listPriv = new List<string>();
        if (isAttachPrivNew) listPriv.Add("new");
        if (isAttachPrivDelete) listPriv.Add("delete");
        if (isForm) listPriv.Add("form");
        if (isForm2) listPriv.Add("form2");
        if (isForm3) listPriv.Add("form3");
        if (isSignature) listPriv.Add("signature");
        if (isAttach) listPriv.Add("attach");
        if (isDiagram) listPriv.Add("diagram");
        // The list is wrapped in commas: with only isAttachPrivNew and isForm set it becomes
        // ",new,form,", and with no flags set it becomes ",,". OnGet reads both forms back because
        // it drops empty entries.
        data.AttachPriv = "," + string.Join(",", listPriv) + ",";
        data.Comment = isComment ? 1 : 0;
        // Both DAO calls receive the same data object, one for the writable items and permissions
        // and one for the hidden items.
        Brasator.FlowCore.FlowProcessDao.SetPrcsItemPriv(data);
        Brasator.FlowCore.FlowProcessDao.SetHiddenItem(data);
        // Rebuilt from the joined strings rather than the raw posted lists, so the redisplayed
        // checkboxes match exactly what was saved.
        Options(data.PrcsItem, data.HiddenItem);
        strMessage = _stringLocalizer["workflow.step_editable_fields.saved"];
    }

    /// <summary>
    /// 流程与步骤的名称；没有该步骤时给出提示并返回 null
    /// </summary>
    private System.Data.DataRow Load()
    {
        // Set before the existence check, so the page gets this value even when the step is
        // missing.
        isWithESignature = ExpressOA.Utility.IsWithESignature();
        System.Data.DataRow drowFlow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
        System.Data.DataRow drowProcess = ExpressOA.Code.FlowTypeService.GetProcessRow(intFlowId, intProcessId);
        // A missing flow or a missing step gives the same message and a null result, and the names
        // are then left unset.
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
    /// 表单 1-3 的字段选项：可写的、隐藏的打勾
    /// </summary>
    private void Options(string strPrcsItem, string strHiddenItem)
    {
        // Indexes 0 to 2 are read directly, so the returned array needs at least three slots; a
        // slot may be null, which leaves that form's name null.
        Brasator.FlowCore.FlowFormData[] arrForm = ExpressOA.Code.FlowFormItems.FormsOfFlow(intFlowId);
        strFormName = arrForm[0]?.FormName;
        strFormName2 = arrForm[1]?.FormName;
        strFormName3 = arrForm[2]?.FormName;
        // Each form is paired with the section of the saved string at the same index, so the
        // writable and hidden lists for form N both come from part N.
        listFormItem = ExpressOA.Code.FlowFormItems.Options(arrForm[0], ExpressOA.Code.FlowFormItems.Section(strPrcsItem, 0));
        listFormItem2 = ExpressOA.Code.FlowFormItems.Options(arrForm[1], ExpressOA.Code.FlowFormItems.Section(strPrcsItem, 1));
        listFormItem3 = ExpressOA.Code.FlowFormItems.Options(arrForm[2], ExpressOA.Code.FlowFormItems.Section(strPrcsItem, 2));
        listFormHidden = ExpressOA.Code.FlowFormItems.Options(arrForm[0], ExpressOA.Code.FlowFormItems.Section(strHiddenItem, 0));
        listFormHidden2 = ExpressOA.Code.FlowFormItems.Options(arrForm[1], ExpressOA.Code.FlowFormItems.Section(strHiddenItem, 1));
        listFormHidden3 = ExpressOA.Code.FlowFormItems.Options(arrForm[2], ExpressOA.Code.FlowFormItems.Section(strHiddenItem, 2));
    }
}
