/*
 * Page model for choosing who handles one existing workflow step. OnGet checks flow_id and id,
 * loads the step's name and its UserOp (or AutoUser when UserOp is empty), and preselects the
 * first matching user as the default host before looking up the template name. OnPost reloads the
 * template and step rows, replaces the step's user list and default host with the posted values,
 * saves them, and shows a saved message instead of redirecting.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data;
using Brasator.FlowCore.Service;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class step_userModel : PageModel
    {
        private readonly IStringLocalizer<step_userModel> _stringLocalizer;

        // 7/5/2024 6:21:15 AM 定义一个构造函数，参数分别指定localizer对应的类型
        public step_userModel(IStringLocalizer<step_userModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        // 7/5/2024 10:57:51 AM
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; } = 0;

        /// <summary>
        /// The step number within the template, bound from the id query value on both GET and POST.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public int intProcessId { get; set; } = 0;

        [BindProperty(Name = "graph", SupportsGet = true)]
        public string strGraph { get; set; }

        [BindProperty]
        public string strToId { get; set; }

        [BindProperty]
        public string strToName { get; set; }

        [BindProperty]
        public string strToUser { get; set; }

        [BindProperty]
        public string strToUserName { get; set; }

        public string strFlowName;

        public string strPrcsId;

        public string strPrcsName;

        public string strMessage;

        public void OnGet()
        {
            // 检查参数的合法性
            if (intFlowId <= 0)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }

            if (intProcessId <= 0)
            {
                strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
                return;
            }

            // 查询流程步骤
            // 4/9/2025 9:43:20 PM 选择设置第一个人为默认
            var query0 = DB._FlowContext.flowprocESS.Where(x => x.FlowTypeId == intFlowId && x.Prcsid! == intProcessId)
                .GroupBy(
                    x => x.Prcsid,
                    (rowkey, rows) => new
                    {
                        rowkey,
                        rows.First().PrcsId,
                        rows.First().PrcsName,
                        rows.First().UserOp,
                        rows.First().AutoUser
                    }
                )
                .Take(1);
            var pi = query0.FirstOrDefault()?.PrcsId?.ToString();
            // A missing step, or one whose PrcsId is null, stops here before any field is read
            // with First.
            if (pi == null)
            {
                strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
                return;
            }
            strPrcsId = pi;
            strPrcsName = query0.First().PrcsName!;
            string userOp = query0.First().UserOp!;
            string autoUser = query0.First().AutoUser!;
            // An empty UserOp falls back to AutoUser; the first user whose id is in the resulting
            // list fills strToId and strToName, which stay unset when none matches.
            var userid = UserExtend.GetReplaceUserIdToEnd(userOp == "" ? autoUser : userOp);
            var queryto = DB._FlowContext.Users.Where(x => userid.Contains(x.UserId)).FirstOrDefault();
            if (queryto != null)
            {
                strToId = queryto.UserId;
                strToName = queryto.UserName!;
            }
            // The template is checked after the step, so a step found under a flow id with no
            // flowtypes row still ends with the not-exist message.
            if (DB._FlowContext.flowtypes.Where(x => x.FlowId == intFlowId).Any())
            {
                var ts4 = DB._FlowContext.flowtypes.Where(x => x.FlowId == intFlowId).Select(x => x.FlowName).FirstOrDefault();
                strFlowName = ts4!;
            }
            else
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }
        }

        public void OnPost()
        {
            // 经办人 strToUser，主办人（缺省经办人）strToId
            System.Data.DataRow drowFlow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
            // Both rows are read again, so the save works from current database values rather than
            // anything kept from the GET.
            System.Data.DataRow drowProcess = ExpressOA.Code.FlowTypeService.GetProcessRow(intFlowId, intProcessId);
            if (drowFlow == null || drowProcess == null)
            {
                strMessage = _stringLocalizer["workflow.step_user.step_not_exist"]; // 该步骤不存在或已删除
                return;
            }
            strFlowName = drowFlow["flow_name"].ToString();
            strPrcsId = drowProcess["prcs_id"].ToString();
            strPrcsName = drowProcess["prcs_name"].ToString();
            // The stored step is converted first, so only PrcsUser and AutoUserOp differ in what
            // SetPrcsUser receives.
            FlowProcessData data = ExpressOA.Code.FlowTypeService.ToFlowProcessData(drowProcess);
            data.PrcsUser = ExpressOA.Code.FlowTypeService.WrapIds(strToUser);
            // A blank strToId sets the host to null; otherwise leading and trailing commas and
            // spaces are stripped, e.g. ",u12, " becomes "u12".
            data.AutoUserOp = string.IsNullOrWhiteSpace(strToId) ? null : strToId.Trim(',', ' ');
            FlowProcessDao.SetPrcsUser(data);
            // No redirect: the page renders again with this message and the reloaded names.
            strMessage = _stringLocalizer["workflow.step_user.saved"];
        }
    }
}
