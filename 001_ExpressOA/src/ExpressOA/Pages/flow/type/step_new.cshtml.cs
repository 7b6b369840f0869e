/*
 * Razor page model that lets a signed-in user add a step to a workflow template. OnGet checks
 * flow_id, suggests the next step number and a default name, and fills the form and verify-type
 * dropdowns and a few user defaults the page shows, checking privileges along the way. OnPost
 * checks the template again and rejects a non-positive or already used step number. It then builds
 * a FlowProcessData from the bound fields, saves it with or without open-form settings, and
 * redirects to the designer. OnGetSelectFormItemList returns the fields of one form as JSON for
 * the approver-field dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.Rendering;
using Brasator.FlowCore.Service;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// Applies to all three handlers, so none of them runs for a request without an authenticated
    /// user.
    /// </summary>
    [Authorize]
    public class step_newModel : PageModel
    {
        private readonly IStringLocalizer<step_newModel> _stringLocalizer;

        // 7/5/2024 6:21:15 AM 定义一个构造函数，参数分别指定localizer对应的类型
        public step_newModel(IStringLocalizer<step_newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        // 7/5/2024 10:57:51 AM
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; } = 0;

        /// <summary>
        /// Binds on GET as well as POST, so the value from the query string is still there when
        /// OnPost picks the redirect target.
        /// </summary>
        [BindProperty(Name = "graph", SupportsGet = true)]
        public string strGraph { get; set; }

        [BindProperty]
        public string strPrcsId { get; set; }

        [BindProperty]
        public string strPrcsName { get; set; }

        /// <summary>
        /// When this holds any non-blank text, OnPost uses it as the next-step list and ignores the
        /// codes in listPrcsToRight.
        /// </summary>
        [BindProperty]
        public string dataPrcsTo { get; set; }

        [BindProperty]
        public List<ListboxItem> listPrcsToLeft { get; set; }

        [BindProperty]
        public List<ListboxItem> listPrcsToRight { get; set; }

        [BindProperty]
        public List<SelectListItem> listApprovalFormId { get; set; }

        [BindProperty]
        public string strApprovalFormId { get; set; }

        [BindProperty]
        public List<SelectListItem> listApprovalItemId { get; set; }

        [BindProperty]
        public string strApprovalItemId { get; set; }

        [BindProperty]
        public string strUserFilter { get; set; }

        [BindProperty]
        public string strAutoType { get; set; }

        [BindProperty]
        public string strUserLock { get; set; }

        [BindProperty]
        public bool isTopDefault { get; set; } = true;

        [BindProperty]
        public string strAutoUserOp { get; set; }

        [BindProperty]
        public string strAutoUserOpName { get; set; }

        [BindProperty]
        public string strAutoUser { get; set; }

        [BindProperty]
        public string strAutoUserName { get; set; }

        [BindProperty]
        public string strComment { get; set; }

        [BindProperty]
        public string strTurnPriv { get; set; }

        [BindProperty]
        public string strAllowBack { get; set; }

        [BindProperty]
        public string strTimeout { get; set; }

        [BindProperty]
        public string strFormsTitle { get; set; }

        [BindProperty]
        public string strFormsId { get; set; }

        [BindProperty]
        public List<SelectListItem> listFormsId { get; set; }

        [BindProperty]
        public List<SelectListItem> listFormsVerifyType { get; set; }

        [BindProperty]
        public string strFormsVerifyType { get; set; }

        [BindProperty]
        public string strFormsAttach { get; set; }

        /// <summary>
        /// Not bound; OnGet fills it from the template row and OnPost from the flow_name column, so
        /// the title shows after either request.
        /// </summary>
        public string strFlowName;

        /// <summary>
        /// Becomes true in OnGet only when more than one form passes the archive filter.
        /// </summary>
        public bool isOpenFormsEnable = false;

        /// <summary>
        /// Localization keys for the page's list bar; OnGet also looks for templates whose FlowName
        /// equals one of these same strings.
        /// </summary>
        public string [] listBoxbarItems = 
        [
            "workflow.step_new.listbar1",
		    "workflow.step_new.listbar2",
		    "workflow.step_new.listbar3",
		    "workflow.step_new.listbar4"
        ];

        /// <summary>
        /// Set when a handler stops early or a privilege check fails; it stays null when every
        /// check in OnGet passes.
        /// </summary>
        public string strMessage;

        public void OnGet()
        {
            // 检查参数的合法性
            if (intFlowId <= 0) 
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }

            // 查询流程步骤
		    // check if this flow is there
            var ts1 = DB._FlowContext.flowtypes.Where(u => u.FlowId == intFlowId).FirstOrDefault();
            // A positive id with no matching template row gets the same message as a non-positive
            // id.
            if (ts1 == null) 
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }

            // Total step count of the template, copied into every grouped row built below.
            var dcount = DB._FlowContext.flowprocESS.Where(x => x.FlowId == intFlowId).Count();

            // Grouping by MultiOuId and taking the first row of each group gives one
            // representative step per MultiOuId value; their UserOp values feed the user lookup
            // below.
            var ts2 = DB._FlowContext.flowprocESS.Where(x => x.FlowId == intFlowId)
                        .GroupBy(
                            x => x.MultiOuId,
                            (rowkey, rows) => new
                            {
                                rowkey,
                                rows.First().Prcsid,
                                rows.First().PrcsName,
                                rows.First().UserOp,
                                rows.First().UserOpName,
                                rows.First().PreSteP,
                                rows.First().Delivery,
                                rows.First().BackMode,
                                rows.First().Comment,
                                rows.First().TurnPriv,
                                rows.First().AllowBack,
                                rows.First().Timeout,
                                rows.First().FormsTitle,
                                rows.First().FormsId,
                                rows.First().FormsVerifyType,
                                rows.First().FormsAttach,
                                rows.First().MultiOuId,
                                rows.First().UserFilter,
                                rows.First().AutoType,
                                rows.First().UserLock,
                                Dcount = dcount,
                            }
                        ); // group by process_id
            // The suggested step number is the highest Prcsid of this template plus one, as a string;
            // with no steps for this template it is "1", and if the highest Prcsid is 4 it
            // is "5".
            strPrcsId = ((DB._FlowContext.flowprocESS.Where(x => x.FlowId == intFlowId).Max(x => (int?)x.Prcsid) ?? 0) + 1).ToString();
            // The default name is the localized step label, a space and the suggested number.
            strPrcsName = _stringLocalizer["workflow.step_new.default_pname"] + " " + strPrcsId;
            // 可选合并经办人
            var userlist = DB._FlowContext.ListsProject(ParseHelperService.ParseEnumerable1Int(ts2.Select(x => x.UserOp)));
            // The first name in the user list, after _UsernameTrim, becomes the default for both
            // strUserLock and strAutoUserName.
            strUserLock = userlist.Select(x => PublicFunc._UsernameTrim(x.UserName)).FirstOrDefault();
            strAutoUserName = userlist.Select(x => PublicFunc._UsernameTrim(x.UserName)).FirstOrDefault();

            // 查询表单
            strFlowName = ts1.FlowName;

            // The template's InSYSTEMTYPE as text; a form is offered below only if the text of its
            // InSYSTEMFORM occurs inside this string.
            var typeclass = ts1.InSYSTEMTYPE.ToString();

            // Each form is tagged "InStr:1" or "InStr:0", and only tags containing "1" survive;
            // e.g. with typeclass "12", a form whose InSYSTEMFORM is 2 is kept and one with 3 is
            // dropped.
            var ts6 = DB._FlowContext.flowtypeformss
                .Select(x => new
                    {
                        x.FormId,
                        x.FormName,
                        x.InSYSTEMFORM,
                        InStr = typeclass!.Contains(x.InSYSTEMFORM.ToString()!) ? "InStr:" + 1 : "InStr:" + 0,
                    }).Where(u => u.InStr.Contains("1")).Select(x => new { x.FormId, x.FormName }).ToList();

            // The current user's Usersocket row supplies Skin; with no row ts5 stays empty, so no
            // form is preselected below.
            var ts4 = DB._FlowContext.Usersocket.Where(x => x.Userid == OnlyUserService._userattendancerelated.Uid).FirstOrDefault();
            var ts5 = "";
            if (ts4 != null)
            {
                ts5 = ts4.Skin;
            }

            // Values "0", "1" and "2" come back as strFormsVerifyType, which OnPost stores
            // unchanged.
            listFormsVerifyType = new List<SelectListItem>
            {
                new SelectListItem(_stringLocalizer["workflow.step_new.form_type_without"],"0"),
			    new SelectListItem(_stringLocalizer["workflow.step_new.form_type_in"],"1"),
			    new SelectListItem(_stringLocalizer["workflow.step_new.form_type_verify_out"],"2"),
            };

            listFormsId = [];
            foreach (var row in ts6)
            {
                // The form whose id text equals the Skin value is marked Selected; every label
                // reads "(N<id>)<name>".
                if (row.FormId.ToString() != ts5)
                {
                    var item = new SelectListItem($"(N{row.FormId})" + row.FormName, row.FormId.ToString());
                    listFormsId.Add(item);
                }
                else
                {
                    var item = new SelectListItem($"(N{row.FormId})" + row.FormName, row.FormId.ToString()) { Selected = true };
                    listFormsId.Add(item);
                }
            }

            // A user with Privid 1 counts only forms whose Archived is not "0"; anyone else counts
            // every form.
            var ts7 = DB._FlowContext.flowtypeformss
                .Select(x => new
                {
                    x.FormId,
                    x.FormName,
                    x.RecoverOrgs,
                    OrgIn = OnlyUserService._userattendancerelated.Privid == 1 ? (x.Archived != "0" ? "true" : "false") : "true"
                }).Where(x => x.OrgIn == "true").ToList();
            // Zero or one remaining form leaves the open-form section disabled.
            if (ts7.Count > 1)
                isOpenFormsEnable = true;

            #region pic set_item
            // Needs a template named by a list bar key whose TypeId equals its
            // InProgressMofifyPrivid as an integer; without one the page shows no_privs and stops.
            var ts8 = DB._FlowContext.flowtypes
                .Where(x => listBoxbarItems.Contains(x.FlowName))
                .Where(x => x.TypeId == Convert.ToInt32(x.InProgressMofifyPrivid)).FirstOrDefault();

            if (ts8 == null)
            {
                strMessage = _stringLocalizer["workflow.general.no_privs"];
                return;
            }

            // 子级3级32级
            var ressoft = FlowTaskService.SortFlowItem(3);
            // SortFlowItem(3) supplies a sort id and type; the first privilege value of that sort
            // id is compared with ts8.TypeId below.
            var listPrivFlow = DB._FlowContext.listsprivleveLs(Convert.ToInt32(ressoft.SortId)).Select(x => x.Priv).FirstOrDefault();
            // The message is set only when the sort id is not 32, the sort type is below 3 and the
            // TypeId differs; this branch sets the message but does not return.
            if (ressoft.SortId != 32 && ressoft.Sorttype < 3 && ts8.TypeId != Convert.ToInt32(listPrivFlow))
            {
                strMessage = _stringLocalizer["workflow.general.no_privs"];
            }
            #endregion

        }

        public void OnPost()
        {
            // 新增步骤：步骤编号为正整数且在本流程中不重复
            System.Data.DataRow drowFlow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
            if (drowFlow == null)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }
            strFlowName = drowFlow["flow_name"].ToString();
            // Inputs such as "0", "-3" or "abc" are rejected here, before any database write.
            if (!int.TryParse(strPrcsId, out int intPrcsId) || intPrcsId <= 0)
            {
                strMessage = _stringLocalizer["workflow.step_new.invalid_id"];
                return;
            }
            // An existing row for this flow and number blocks the insert.
            if (ExpressOA.Code.FlowTypeService.GetProcessRow(intFlowId, intPrcsId) != null)
            {
                strMessage = _stringLocalizer["workflow.step_new.id_exist"];
                return;
            }
            // A null right-hand list gives an empty string; otherwise each item's Code is joined
            // with commas.
            string strPrcsTo = !string.IsNullOrWhiteSpace(dataPrcsTo) ? dataPrcsTo : string.Join(",", (listPrcsToRight ?? []).Select(x => x.Code));
            // PrcsTo is split with RemoveEmptyEntries and TrimEntries and joined again, e.g. " 2,
            // ,3," becomes "2,3"; an unparsable timeout is stored as null, not zero; layout: step
            // 7 gets left 40+1*160=200 and top 40+1*100=140, while step 5 stays in the first row
            // at left 680, top 40.
            FlowProcessData data = new FlowProcessData
            {
                FlowId = intFlowId,
                PrcsId = intPrcsId,
                PrcsName = string.IsNullOrWhiteSpace(strPrcsName) ? _stringLocalizer["workflow.step_new.default_pname"] + " " + intPrcsId : strPrcsName.Trim(),
                PrcsTo = string.Join(",", strPrcsTo.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)),
                ApprovalField = strApprovalItemId,
                UserFilter = ExpressOA.Code.ObjectExtensions.ObjToInt(strUserFilter),
                AutoType = ExpressOA.Code.ObjectExtensions.ObjToInt(strAutoType),
                UserLock = ExpressOA.Code.ObjectExtensions.ObjToInt(strUserLock),
                TopDefault = isTopDefault,
                AutoUserOp = strAutoUserOp,
                AutoUser = ExpressOA.Code.FlowTypeService.WrapIds(strAutoUser),
                Comment = ExpressOA.Code.ObjectExtensions.ObjToInt(strComment),
                TurnPriv = ExpressOA.Code.ObjectExtensions.ObjToInt(strTurnPriv),
                AllowBack = ExpressOA.Code.ObjectExtensions.ObjToInt(strAllowBack),
                TimeOut = int.TryParse(strTimeout, out int intTimeout) ? intTimeout : null,
                // 新步骤在流程图中按编号排开，每行五个
                SetLeft = 40 + (intPrcsId - 1) % 5 * 160,
                SetTop = 40 + (intPrcsId - 1) / 5 * 100
            };
            // Only a positive numeric strFormsId takes the open-form insert; otherwise the plain
            // Insert runs and the form fields are never copied into data.
            if (int.TryParse(strFormsId, out int intFormsId) && intFormsId > 0)
            {
                // 开放表单
                data.FormsId = intFormsId;
                data.FormsTitle = strFormsTitle;
                data.FormsVerifyType = strFormsVerifyType;
                // A checkbox posting "on", or the values "1" or "true", gives true; any other
                // value, including null, gives false.
                data.FormsAttach = strFormsAttach is "1" or "true" or "on";
                // FormsRandom is filled only on the open-form path.
                data.FormsRandom = ImageHelper.IdGenerator();
                FlowProcessDao.InsertWithOpenForms(data);
            }
            else
            {
                FlowProcessDao.Insert(data);
            }
            // Only strGraph "1" returns to the diagram view; any other value, including null, goes
            // to the list view of the same flow_id.
            Response.Redirect((strGraph == "1" ? "designer_diagram" : "designer_list") + "?flow_id=" + intFlowId);
        }

        /// <summary>
        /// 表单的字段（审批人字段的选项）：?handler=SelectFormItemList&form_id=表单编号
        /// </summary>
        public ActionResult OnGetSelectFormItemList()
        {
            // form starts null and is filled by ref; the null-conditional read below keeps a form
            // that is still null from throwing here.
            FlowFormData form = null;
            FlowFormDao.GetFormModelByFormId(ExpressOA.Code.ObjectExtensions.ObjToInt(Request.Query["form_id"].ToString()), ref form);
            // Each parsed field becomes { value = Code, text = Name }, the pairs the
            // approver-field dropdown is filled from.
            return new JsonResult(ExpressOA.Code.FlowFormItems.Parse(form?.FormModel).Select(x => new { value = x.Code, text = x.Name }));
        }
    }
}
