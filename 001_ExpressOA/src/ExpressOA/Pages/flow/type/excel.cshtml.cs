/*
 * Lets a user choose, for each of up to three forms in a flow, which fields go into the flow's
 * query field list used for the Excel export. GET loads the flow row through ShowFlow and, if it
 * exists, builds three checkbox lists from the row's stored query_item string. POST joins the
 * three posted selections into one string, stores it, and rebuilds the lists from that same
 * string. ShowFlow runs first in both handlers and either fills the flow name or sets the
 * not-found message, so the page has something to show in either case.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Dapper;
using Microsoft.VisualBasic.FileIO;
using Microsoft.AspNetCore.Http.Features;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class type_excelModel : PageModel
    {
        private readonly IStringLocalizer<type_excelModel> _stringLocalizer;

        #region OnGet
        /// <summary>
        /// Bound from the flow_id query value on GET as well as on POST, so both handlers work on
        /// the same flow.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }

        [BindProperty]
        public List<SelectListItem> listQueryItem { get; set; }
        [BindProperty]
        public List<SelectListItem> listQueryItem2 { get; set; }
        [BindProperty]
        public List<SelectListItem> listQueryItem3 { get; set; }

        /// <summary>
        /// Values of the boxes checked for form 1. QueryItem2 and QueryItem3 hold forms 2 and 3,
        /// and OnPost joins all three in that order.
        /// </summary>
        [BindProperty]
        public List<string> QueryItem { get; set; }
        [BindProperty]
        public List<string> QueryItem2 { get; set; }
        [BindProperty]
        public List<string> QueryItem3 { get; set; }

        public string strFlowName;
        public string strFormName;
        public string strFormName2;
        public string strFormName3;
        public string strMessage;

      

        //数据初始化
        public void OnGet()
        {
            // When the flow is missing, the option lists are left unset and only the message is
            // shown.
            if (ShowFlow(out System.Data.DataRow drow))
            {
                Options(drow["query_item"].ToString());
            }
        }

        /// <summary>
        /// 流程名称；没有该流程时给出提示并返回 false
        /// </summary>
        private bool ShowFlow(out System.Data.DataRow drow)
        {
            drow = ExpressOA.Code.FlowTypeFactory.GetFlowTypeRow(intFlowId);
            if (drow == null)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"];
                return false;
            }
            strFlowName = drow["flow_name"].ToString();
            return true;
        }

        /// <summary>
        /// 表单 1-3 的字段选项，已选为导出（查询）字段的打勾
        /// </summary>
        private void Options(string strQueryItem)
        {
            // Slots 0 to 2 are read, so the array needs at least three entries. A slot may be
            // null, and then the matching form name stays null.
            Brasator.FlowCore.FlowFormData[] arrForm = ExpressOA.Code.FlowFormItems.FormsOfFlow(intFlowId);
            strFormName = arrForm[0]?.FormName;
            strFormName2 = arrForm[1]?.FormName;
            strFormName3 = arrForm[2]?.FormName;
            // Each form is paired with the stored string and its own position, 0, 1 or 2, so each
            // list is built from the matching form.
            listQueryItem = ExpressOA.Code.FlowFormItems.Options(arrForm[0], ExpressOA.Code.FlowFormItems.Section(strQueryItem, 0));
            listQueryItem2 = ExpressOA.Code.FlowFormItems.Options(arrForm[1], ExpressOA.Code.FlowFormItems.Section(strQueryItem, 1));
            listQueryItem3 = ExpressOA.Code.FlowFormItems.Options(arrForm[2], ExpressOA.Code.FlowFormItems.Section(strQueryItem, 2));
        }
        #endregion

        #region OnPost
        //生成相应的文件--excel
        public void OnPost()
        {
            // 保存导出 Excel 的字段（流程的查询字段）
            if (ShowFlow(out System.Data.DataRow drow))
            {
                // The save happens before Options, so the redisplayed checkboxes come from the
                // string just written, without reading the flow row again.
                string strQueryItem = ExpressOA.Code.FlowFormItems.Join(QueryItem, QueryItem2, QueryItem3);
                Brasator.FlowCore.FlowTypeDao.UpdateQueryItem(intFlowId, strQueryItem);
                Options(strQueryItem);
                strMessage = _stringLocalizer["flow.excel.saved"];
            }
        }
        #endregion

        public type_excelModel(Microsoft.Extensions.Localization.IStringLocalizer<type_excelModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
