/*
 * Creates a new flow type. OnGet builds the drop-down lists: flow sorts with an unclassified entry
 * 0 in front, and three form lists from one FlowFormDao query, each led by a blank-form entry 0.
 * OnPost copies the bound fields into a FlowType, taking the flow number and type code from the
 * chosen kind, and inserts it through FlowTypeService. It then redirects to the step designer list
 * for the new id, or to an error page when the insert returns no positive id.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using System.Web;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using ExpressOA.Base;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public partial class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// These properties are bound only on POST; on GET they keep their defaults, so OnGet
        /// compares the list values against null and preselects nothing.
        /// </summary>
        [BindProperty]
        public string strFlowName { get; set; }
        [BindProperty]
        public string strSortId { get; set; }
        [BindProperty]
        public List<SelectListItem> listSortId { get; set; }
        [BindProperty]
        public string strFlowNo { get; set; }
        [BindProperty]
        public string strFlowType { get; set; }
        [BindProperty]
        public string strFormId { get; set; }
        [BindProperty]
        public List<SelectListItem> listFormId { get; set; }
        [BindProperty]
        public string strFormId2 { get; set; }
        [BindProperty]
        public List<SelectListItem> listFormId2 { get; set; }
        [BindProperty]
        public string strFormId3 { get; set; }
        [BindProperty]
        public List<SelectListItem> listFormId3 { get; set; }
        [BindProperty]
        public string strNewUser { get; set; }
        [BindProperty]
        public string strNewDept { get; set; }
        [BindProperty]
        public string strRuleOther { get; set; }
        [BindProperty]
        public string strFlowDoc { get; set; }
        [BindProperty]
        public string strFlowDesc { get; set; }
        [BindProperty]
        public string strAutoName { get; set; }
        [BindProperty]
        public string strAutoCounter { get; set; }
        [BindProperty]
        public string strAutoLen { get; set; }
        [BindProperty]
        public string strAutoEdit { get; set; }
        /// <summary>
        /// The print and export switches start on, and OnPost stores each one as 1 or 0.
        /// </summary>
        [BindProperty]
        public bool isDocxSplitPrint { get; set; } = true;
        [BindProperty]
        public bool isPdfSplitPrint { get; set; } = true;
        [BindProperty]
        public bool isPrintTemplateSignature { get; set; } = true;
        [BindProperty]
        public bool isPrintTemplateAttach { get; set; } = true;
        [BindProperty]
        public bool isPrintTemplateComment { get; set; } = true;
        [BindProperty]
        public bool isPrintTemplateDiagram { get; set; } = true;
        [BindProperty]
        public bool isQueryExcel { get; set; } = true;

        /// <summary>
        /// Read from Utility each time a page model is created, which is once per request, and
        /// exposed to the page.
        /// </summary>
        public bool isWithESignature = ExpressOA.Utility.IsWithESignature();
        public bool isBusinessOrEnterpriseEdition = ExpressOA.Utility.IsBusinessOrEnterpriseEdition();
        public bool isPowerUltimate = ExpressOA.Utility.IsPowerUltimate();
        public bool isExportToPdfSupported = ExpressOA.Utility.IsExportToPdfSupported();
        public void OnGet()
        {
            // A sort is marked selected when its sort_id text equals strSortId.
            listSortId = Brasator.FlowCore.FlowSortDao.SelectAll().AsEnumerable()
                .Select(row => new SelectListItem(row["sort_name"].ToString(), row["sort_id"].ToString(), row["sort_id"].ToString() == strSortId)).ToList();
            // The unclassified entry has value 0, which OnPost stores as SORT_ID 0.
            listSortId.Insert(0, new SelectListItem(_stringLocalizer["flow.edit.type.noclassified"], "0"));
            DataTable dtbForm = Brasator.FlowCore.FlowFormDao.SelectAll();
            // One query result feeds all three lists, and each list marks its own selected id.
            listFormId = FormList(dtbForm, strFormId);
            listFormId2 = FormList(dtbForm, strFormId2);
            listFormId3 = FormList(dtbForm, strFormId3);
        }

        private List<SelectListItem> FormList(DataTable dtbForm, string strSelected)
        {
            List<SelectListItem> listForm = dtbForm.AsEnumerable()
                .Select(row => new SelectListItem(row["form_name"].ToString(), row["form_id"].ToString(), row["form_id"].ToString() == strSelected)).ToList();
            // The first entry, labelled by the flow.edit.newform.blank resource, has value 0.
            listForm.Insert(0, new SelectListItem(_stringLocalizer["flow.edit.newform.blank"], "0"));
            return listForm;
        }

        /// <summary>
        /// 流程编号：填写的编号；没有填写时为下一个流程号（4 位，不足补 0）
        /// </summary>
        private string GetFlowNo(string strNo)
        {
            // Entered text that is not blank is kept, trimmed. Otherwise the next number is one
            // above the highest flow_id in org_flow_type, padded to four digits: a highest id of
            // 41 gives 0042, an empty table gives 0001, and 12345 stays 12345 because the format
            // only pads.
            if (!string.IsNullOrWhiteSpace(strNo))
            {
                return strNo.Trim();
            }
            return Convert.ToInt32(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT COALESCE(max(flow_id), 0) + 1 FROM org_flow_type")).ToString("0000");
        }
        public string strMessage;
        public void OnPost()
        {
            FlowType flowType = new FlowType();
            flowType.FLOW_NAME = strFlowName;
            // Convert.ToInt32 turns a null string into 0 and throws FormatException on text that
            // is not numeric; the same holds for the form, auto-length and counter fields below.
            flowType.SORT_ID = Convert.ToInt32(strSortId);
            // Kind 1 maps to FLOW_TYPE 2 and any kind other than 1 or 2 to FLOW_TYPE 3, both with
            // a generated number if none was entered. Kind 2 maps to FLOW_TYPE 1 and keeps the
            // number exactly as posted.
            if (strFlowType == "1")
            {
                flowType.FLOW_NO = GetFlowNo(strFlowNo);
                flowType.FLOW_TYPE = 2;
                flowType.SUBFLOW = "";
            }
            else if (strFlowType == "2")
            {
                flowType.FLOW_NO = strFlowNo;
                flowType.FLOW_TYPE = 1;
                flowType.SUBFLOW = "";
            }
            else
            {
                flowType.FLOW_NO = GetFlowNo(strFlowNo);
                flowType.FLOW_TYPE = 3;
                flowType.SUBFLOW = "";
            }

            // When VersionNo is "6.0-Basic", the first form is fixed to id 1 whatever was chosen.
            if (Utility.VersionNo == "6.0-Basic")
            {
                flowType.FORM_ID = 1;
            }
            else
            {
                flowType.FORM_ID = Convert.ToInt32(strFormId);
            }
            flowType.FORM_ID2 = Convert.ToInt32(strFormId2);
            flowType.FORM_ID3 = Convert.ToInt32(strFormId3);

            flowType.AUTO_NAME = strAutoName?.Trim();
            flowType.AUTO_LEN = Convert.ToInt32(strAutoLen);
            flowType.AUTO_COUNTER = Convert.ToInt32(strAutoCounter);
            flowType.AUTO_EDIT = strAutoEdit;
            flowType.NEW_USER = FlowTypeService.WrapIds(strNewUser);
            flowType.NEW_DEPT = FlowTypeService.WrapIds(strNewDept);
            flowType.RULE_OTHER = strRuleOther;
            flowType.FLOW_DESC = strFlowDesc;
            // Only FLOW_DOC has its single quotes doubled before storing; a null value stays null.
            flowType.FLOW_DOC = strFlowDoc?.Replace("'", "''");
            flowType.COPY_FLAG = 0;
            flowType.QUERY_EXCEL = isQueryExcel ? 1 : 0;
            flowType.PINDX = 1;
            // Every new flow starts with the native print model, PINDX 1 and COPY_FLAG 0.
            flowType.PRINT_MODEL = (int)PrintType.Native;
            flowType.DOCX_SPLIT_PRINT = isDocxSplitPrint ? 1 : 0;
            flowType.PDF_SPLIT_PRINT = isPdfSplitPrint ? 1 : 0;
            flowType.PRINT_TEMPLATE_SIGNATURE = isPrintTemplateSignature ? 1 : 0;
            flowType.PRINT_TEMPLATE_ATTACH = isPrintTemplateAttach ? 1 : 0;
            flowType.PRINT_TEMPLATE_COMMENT = isPrintTemplateComment ? 1 : 0;
            flowType.PRINT_TEMPLATE_DIAGRAM = isPrintTemplateDiagram ? 1 : 0;
            int flowId = FlowTypeService.InsertFlowType(flowType);
            // The relative target resolves against the current folder, which leads to the designer
            // list for the new flow.
            if (flowId > 0)
                Response.Redirect("designer_list?flow_id=" + flowId);
            else
            {
                Response.Redirect("/Error/error_402");
            }
        }
    }
}
