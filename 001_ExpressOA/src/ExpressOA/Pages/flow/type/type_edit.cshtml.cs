/*
 * Loads and saves the settings of one flow type. OnGet checks that the caller holds right 406 or
 * 408, then picks the flow from the bound flow_id or the SelectedFlowId cookie and copies its
 * oa_flow_type row into the bound properties. It builds the lists for sort, flow type and three
 * forms, sets edition flags from the stored license value, reads the permission ranges, and sets a
 * one-minute block on this user's flow edit menu row. OnPost repeats the rights check and, for an
 * existing flow only, checks the name, serial pattern and flow number, then copies Request.Form
 * into a QuickSQL.oa_flow_type and saves it with QuickSQL.Update.
 */
using ExpressOA.Base;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// Every handler needs a signed-in user; the flow rights are checked in code on top of that.
/// </summary>
[Authorize]
public class type_editModel(IStringLocalizer<type_editModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<type_editModel> _stringLocalizer = stringLocalizer;
    /// <summary>
    /// Bound from flow_id on GET and POST, but OnGet replaces it with the SelectedFlowId cookie
    /// whenever that cookie exists, and OnPost saves only when it is above 0.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { set; get; }
    /// <summary>
    /// The string properties mirror oa_flow_type columns. OnGet fills them from the row, while
    /// OnPost reads the same names from Request.Form directly instead of using the bound values.
    /// </summary>
    [BindProperty]
    public string? strFlowName { set; get; }
    [BindProperty]
    public string? strSortId { set; get; }
    /// <summary>
    /// The list properties are dropdown data built by OnGet; OnPost does not rebuild them.
    /// </summary>
    [BindProperty]
    public List<SelectListItem>? listSortId { set; get; }
    [BindProperty]
    public string? strFlowNo { set; get; }
    [BindProperty]
    public string? strFlowType { set; get; }
    [BindProperty]
    public List<SelectListItem>? listFlowType { set; get; }
    [BindProperty]
    public string? strFormId { set; get; }
    [BindProperty]
    public List<SelectListItem>? listFormId { set; get; }
    [BindProperty]
    public string? strFormId2 { set; get; }
    [BindProperty]
    public List<SelectListItem>? listFormId2 { set; get; }
    [BindProperty]
    public string? strFormId3 { set; get; }
    [BindProperty]
    public List<SelectListItem>? listFormId3 { set; get; }
    [BindProperty]
    public string? strRuleOther { set; get; }
    [BindProperty]
    public string? strFlowDoc { set; get; }
    [BindProperty]
    public string? strFlowDesc { set; get; }
    [BindProperty]
    public string? strAutoName { set; get; }
    [BindProperty]
    public string? strAutoCounter { set; get; }
    /// <summary>
    /// Kept as text so an empty field can be told apart; OnPost stores an empty value as 0 and
    /// otherwise converts it to an int.
    /// </summary>
    [BindProperty]
    public string? strAutoLen { set; get; }
    [BindProperty]
    public string? strAutoEdit { set; get; }
    /// <summary>
    /// The print and export switches start true, so a new flow shows them on, and a loaded row
    /// turns one off for an empty or 0 column. OnPost reads them from form keys such as
    /// is_docx_split_print, not from these property names.
    /// </summary>
    [BindProperty]
    public bool isDocxSplitPrint { set; get; } = true;
    [BindProperty]
    public bool isPdfSplitPrint { set; get; } = true;
    [BindProperty]
    public bool isPrintTemplateSignature { set; get; } = true;
    [BindProperty]
    public bool isPrintTemplateAttach { set; get; } = true;
    [BindProperty]
    public bool isPrintTemplateComment { set; get; } = true;
    [BindProperty]
    public bool isPrintTemplateDiagram { set; get; } = true;
    [BindProperty]
    public bool isQueryExcel { set; get; } = true;
    /// <summary>
    /// 查询新登录用户的所属角色的权限
    /// <para>若无对应角色的权限，可插入一条类型为3的权限范围记录，记录相关用户的角色ID、权限内容为“:402:”等，便于理解的说明为“默认角色权限”。</para>
    /// </summary>
    /// <param name="strNewDept">待查询的角色ID</param>
    /// <returns>查询到的权限</returns>
    public string GetNewUserDeptPriv(String strNewUser, String strNewDept)
    {
        // Looks for type 3 rows of oa_system_purv_set whose dept_id contains strNewDept. If any
        // exist, it reads dept_priv from them, cut to 200 characters by LEFT and sorted by
        // priv_order ascending; otherwise it reads the row with a null or empty dept_id, and if
        // that is blank too it builds the same default text as strTopNewPriv.
        string GetNewUserDeptPriv = "";
        try
        {
            // strNewDept goes into instr unquoted, and the count is compared as text against 0
            // after trimming; OnGet calls this with 0.
            if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_purv_set WHERE type_id=3 AND instr(dept_id," + strNewDept + ")>0").Trim() != "0")
            {
                GetNewUserDeptPriv = QuickSQL.ReadFieldValue("SELECT LEFT(dept_priv,200) FROM oa_system_purv_set WHERE type_id=3 AND instr(dept_id," + strNewDept + ")>0 ORDER BY priv_order ASC").Trim();
            }
            else
            {
                GetNewUserDeptPriv = QuickSQL.ReadFieldValue("SELECT LEFT(dept_priv,200) FROM oa_system_purv_set WHERE type_id=3 AND (ISNULL(dept_id) OR dept_id='')").Trim();
                if (GetNewUserDeptPriv.Trim() == "")
                {
                    // Example: with neither a matching row nor a blank-dept row, the result is 0:
                    // followed by the message3 text and 0:.
                    GetNewUserDeptPriv = "0:" + _stringLocalizer["flow.view.message3"] + "0:";
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the error text is written into the response and an empty string is
            // returned.
            Response.WriteAsync(_stringLocalizer["A3.debug1"] + ex.Message + _stringLocalizer["A3.debug2"]);
            return "";
        }
        return GetNewUserDeptPriv;
    }
    /// <summary>
    /// 显示用户ID号对应的人员姓名
    /// </summary>
    /// <param name="userIds">用户id，用逗号间隔</param>
    /// <returns>该ID在数据库中对应的姓名</returns>
    public string GetUserNames(string userIds)
    {
        // userIds must be wrapped in commas, because the query keeps users whose ,user_id, occurs
        // in it. For ,3,12, users 3 and 12 match; for 3,12 neither does, since ,3, and ,12, are
        // not in that text.
        string fileManagerNames = "";
        try
        {
            // Names come back sorted by user_name and each gets a trailing comma; a null userIds
            // acts as an empty list and matches no one.
            foreach (DataRow row in QuickSQL.ReadDataSet("SELECT user_name FROM oa_system_user WHERE instr('" + (userIds ?? "").Replace("'", "''") + "',','||user_id||',')>0 ORDER BY user_name ASC").Tables[0].Rows)
            {
                fileManagerNames += row["user_name"].ToString() + ",";
            }
            // TrimEnd drops the last comma, so two matches give two names joined by one comma and
            // no match gives an empty string.
            fileManagerNames = fileManagerNames.TrimEnd(',');
            return fileManagerNames;
        }
        catch (Exception ex)
        {
            Response.WriteAsync(_stringLocalizer["user01.Message3"] + ex.Message + _stringLocalizer["user01.Message4"]);
            return "";
        }
    }

    /// <summary>
    /// 层级显示部门名称
    /// </summary>
    /// <param name="deptId">部门ID</param>
    /// <param name="deptName">层级显示的部门名称</param>
    /// <param name="dtbDepartment">部门数据表</param>
    public void PrentDeptName(int deptId, ref String deptName, DataTable dtbDepartment)
    {
        // Recurses to the parent before appending, so the top department comes first. For dept 7
        // with parent 3, and 3 with parent 0, an empty deptName becomes " / name of 3 / name of
        // 7". The recursion ends only when a parent of 0 is reached.
        if (deptId != 0)
        {
            PrentDeptName(Convert.ToInt32(QuickSQL.ReadDataRow(dtbDepartment, "dept_id", deptId.ToString())["parent"]), ref deptName, dtbDepartment);
            deptName = deptName + " / " + QuickSQL.ReadDataRow(dtbDepartment, "dept_id", deptId.ToString())["dept_name"];
        }
    }
    /// <summary>
    /// Turns a missing or non-numeric form id into 0, so the form queries below always get a
    /// number.
    /// </summary>
    private static int ToId(string? value) => int.TryParse(value, out int id) ? id : 0;
    /// <summary>
    /// Set in OnGet when oa_flow_run holds at least one run of this flow.
    /// </summary>
    public bool isUsed = false;
    /// <summary>
    /// Starts with the same fallback text GetNewUserDeptPriv builds; OnGet replaces it with that
    /// method's result for dept 0.
    /// </summary>
    public string strTopNewPriv = "0:" + stringLocalizer["flow.view.message3"] + "0:";
    /// <summary>
    /// OnGet fills these three from the stored ranges, with the first and last character removed.
    /// </summary>
    public string strNewPriv = "";
    public string strManageUser = "";
    public string strQueryUser = "";
    public string strFormName = "";
    public string strFormName2 = "";
    public string strFormName3 = "";
    /// <summary>
    /// Set in OnGet; isWithESignature decides which forms the first form list offers.
    /// </summary>
    public bool isWithESignature = false;
    public bool isBusinessOrEnterpriseEdition = false;
    public bool isPowerUltimate = false;
    public bool isExportToPdfSupported = false;
    public string strMessage = "";
    public void OnGet()
    {
        string? strUserId = Basis.CookieUserId;try
        {

            //检查权限
            if (Request.Cookies["UserPrivFlow"] == null || Request.Cookies["UserPrivFlow"].Trim() == "")
            {
                // With no UserPrivFlow cookie only the database counts; with one, both cookie and
                // database must show 406 or 408. Otherwise Validation.Proving decides whether to
                // stop.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0 OR instr(right_code,',408,')>0)", 0) == 0)
                {
                    if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                    {
                        return;
                    }
                }
            }
            else if ((Request.Cookies["UserPrivFlow"].IndexOf(",406,") < 0 && Request.Cookies["UserPrivFlow"].IndexOf(",408,") < 0) || QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0 OR instr(right_code,',408,')>0)", 0) == 0)
            {
                if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                {
                    return;
                }
            }

            //初始化
            if (Request.Query["type"].ToString().Trim() == "new_step1" && Request.HasFormContentType == false)
            {
                // A GET with type=new_step1 tells the browser to drop SelectedFlowId for later
                // requests.
                Response.Cookies.Delete("SelectedFlowId");
            }
            // Item 8 of GetBasicInfo selects the edition: 2, 3 or 4 enable e-signature forms, and
            // anything else leaves them off.
            switch (Documents.GetBasicInfo()[8])
            {
                case "0":
                case "1":
                    isWithESignature = false;
                    break;
                case "2":
                case "3":
                case "4":
                    isWithESignature = true;
                    break;
                default:
                    isWithESignature = false;
                    break;
            }
            // Without bound serial settings, as on every GET, the localized defaults are filled
            // with a length of 6; a loaded flow overwrites them below.
            if (strAutoName == null)
            {
                strAutoName = _stringLocalizer["flow.edit.automaticserialnumbername"];
                strAutoCounter = _stringLocalizer["flow.edit.automaticserialnumbercounter"];
                strAutoLen = "6";
                strAutoEdit = _stringLocalizer["flow.edit.automaticserialnumberedit"];
            }
            if (strFlowNo == null)
            {
                // The flow type defaults to the localized Outsource text whenever strFlowNo is
                // unbound.
                strFlowType = _stringLocalizer["market.RequisitionType.Outsource"];
            }
            if (Request.Cookies["SelectedFlowId"] != null)
            {
                // The cookie wins over the bound flow_id; a non-numeric cookie value makes
                // Convert.ToInt32 throw into the outer catch.
                this.intFlowId = Convert.ToInt32(Request.Cookies["SelectedFlowId"]!.Trim());
            }
            if (Request.Query["type"].ToString().Trim() == "copy_step1" && Request.Cookies["SelectedFlowId"] != null)
            {
                this.intFlowId = Convert.ToInt32(Request.Cookies["SelectedFlowId"]!.Trim());
            }

            //检查并读取流程相关信息
            if (this.intFlowId != 0)
            {
                // A missing flow stops here with message8 before any list is built, so the list
                // properties stay null.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_type WHERE flow_id=" + this.intFlowId, 0) == 0)
                {
                    strMessage = _stringLocalizer["flow.data.message8"] + this.intFlowId.ToString() + _stringLocalizer["flow.data.message2"];
                    return;
                }
                try
                {
                    // Any failure reading the row or its columns ends with message15 instead of
                    // the general error text.
                    DataRow dtrFlow = QuickSQL.ReadDataRow("SELECT * FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
                    this.strFlowName = dtrFlow["flow_name"].ToString();
                    this.strSortId = dtrFlow["sort_id"].ToString();
                    this.strFlowNo = dtrFlow["flow_no"].ToString();
                    this.strFormId = dtrFlow["form_id"].ToString();
                    this.strAutoName = dtrFlow["auto_name"].ToString();
                    this.strAutoCounter = dtrFlow["auto_counter"].ToString();
                    this.strAutoLen = dtrFlow["auto_len"].ToString();
                    this.strAutoEdit = dtrFlow["auto_edit"].ToString();
                    this.strFlowType = dtrFlow["flow_type"].ToString();
                    this.strRuleOther = dtrFlow["rule_other"].ToString();
                    this.strFlowDoc = dtrFlow["flow_doc"].ToString();
                    this.strFlowDesc = dtrFlow["flow_desc"].ToString();
                    this.strFormId2 = dtrFlow["form_id2"].ToString();
                    this.strFormId3 = dtrFlow["form_id3"].ToString();
                    // Each switch maps an empty or 0 column to false and 1 to true; any other
                    // value leaves the property at its default of true.
                    switch (dtrFlow["is_docx_split_print"].ToString())
                    {
                        case "":
                        case "0":
                            this.isDocxSplitPrint = false;
                            break;
                        case "1":
                            this.isDocxSplitPrint = true;
                            break;
                    }
                    switch (dtrFlow["is_pdf_split_print"].ToString())
                    {
                        case "":
                        case "0":
                            this.isPdfSplitPrint = false;
                            break;
                        case "1":
                            this.isPdfSplitPrint = true;
                            break;
                    }
                    switch (dtrFlow["is_print_template_signature"].ToString())
                    {
                        case "":
                        case "0":
                            this.isPrintTemplateSignature = false;
                            break;
                        case "1":
                            this.isPrintTemplateSignature = true;
                            break;
                    }
                    switch (dtrFlow["is_print_template_attach"].ToString())
                    {
                        case "":
                        case "0":
                            this.isPrintTemplateAttach = false;
                            break;
                        case "1":
                            this.isPrintTemplateAttach = true;
                            break;
                    }
                    switch (dtrFlow["is_print_template_comment"].ToString())
                    {
                        case "":
                        case "0":
                            this.isPrintTemplateComment = false;
                            break;
                        case "1":
                            this.isPrintTemplateComment = true;
                            break;
                    }
                    switch (dtrFlow["is_print_template_diagram"].ToString())
                    {
                        case "":
                        case "0":
                            this.isPrintTemplateDiagram = false;
                            break;
                        case "1":
                            this.isPrintTemplateDiagram = true;
                            break;
                    }
                    switch (dtrFlow["is_query_excel"].ToString())
                    {
                        case "":
                        case "0":
                            this.isQueryExcel = false;
                            break;
                        case "1":
                            this.isQueryExcel = true;
                            break;
                    }
                }
                catch (Exception)
                {
                    strMessage = _stringLocalizer["market.opinion.message15"];
                    return;
                }
                // isUsed is true once the flow has at least one run.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_run WHERE flow_id=" + this.intFlowId, 0) != 0)
                {
                    this.isUsed = true;
                }
            }

            //层级方式列出所有流程分类
            this.listSortId = new SelectList(QuickSQL.SelectFlowSort(new DataTable()), "sort_id", "sort_name", this.intFlowId == 0 ? null : this.strSortId).ToList();
            if (this.listSortId != null)
            {
                // Entry 0 stands for unclassified and goes first; the stored sort is preselected
                // only for an existing flow.
                this.listSortId.Insert(0, new SelectListItem(_stringLocalizer["flow.edit.type.noclassified"], "0"));
            }
            // The three flow types are localized texts, and the stored flow_type text is
            // preselected, with the Outsource text passed as the fallback. A stored value is
            // selected only when it equals the current localized text.
            this.listFlowType = new SelectList(new string[]
            {
                    _stringLocalizer["market.RequisitionType.Outsource"],
                    _stringLocalizer["market.RequisitionType.Internal"],
                    _stringLocalizer["market.RequisitionType.Record"],
            }, QuickSQL.ReadFieldValue("SELECT flow_type FROM oa_flow_type WHERE flow_id=" + this.intFlowId + "", _stringLocalizer["market.RequisitionType.Outsource"])).ToList();
            if (isWithESignature)
            {
                // With e-signature, the first list offers the current form plus forms whose
                // lib_name is eSignatureTemplate; otherwise it offers the current form plus all
                // other forms. The current form stays listed either way.
                this.listFormId = new SelectList(QuickSQL.SelectForm("SELECT a.form_id,a.form_name,a.form_label FROM oa_flow_form AS a WHERE (a.form_id=" + ToId(this.strFormId) + " OR a.lib_name='eSignatureTemplate') ORDER BY a.form_name"), "form_id", "form_name", this.intFlowId == 0 ? null : this.strFormId).ToList();
            }
            else
            {
                this.listFormId = new SelectList(QuickSQL.SelectForm("SELECT a.form_id,a.form_name,a.form_label FROM oa_flow_form AS a WHERE (a.form_id=" + ToId(this.strFormId) + " OR a.lib_name<>'eSignatureTemplate') ORDER BY a.form_name"), "form_id", "form_name", this.intFlowId == 0 ? null : this.strFormId).ToList();
            }
            // Entry 0 means no form and goes first in each of the three lists.
            this.listFormId.Insert(0, new SelectListItem(_stringLocalizer["flow.edit.newform.blank"], "0"));
            // Forms 2 and 3 always leave out eSignatureTemplate forms, except the one already
            // chosen.
            this.listFormId2 = new SelectList(QuickSQL.SelectForm("SELECT a.form_id,a.form_name,a.form_label FROM oa_flow_form AS a WHERE (a.form_id=" + ToId(this.strFormId2) + " OR a.lib_name<>'eSignatureTemplate') ORDER BY a.form_name"), "form_id", "form_name", this.intFlowId == 0 ? null : this.strFormId2).ToList();
            this.listFormId2.Insert(0, new SelectListItem(_stringLocalizer["flow.edit.newform.blank"], "0"));
            this.listFormId3 = new SelectList(QuickSQL.SelectForm("SELECT a.form_id,a.form_name,a.form_label FROM oa_flow_form AS a WHERE (a.form_id=" + ToId(this.strFormId3) + " OR a.lib_name<>'eSignatureTemplate') ORDER BY a.form_name"), "form_id", "form_name", this.intFlowId == 0 ? null : this.strFormId3).ToList();
            this.listFormId3.Insert(0, new SelectListItem(_stringLocalizer["flow.edit.newform.blank"], "0"));
            // The stored license text is compared with values Encipherment.Encrypt5 builds from
            // fixed labels using one MD5 instance. A match on the two-step value sets both the PDF
            // export and business flags. Otherwise one group of labels sets only
            // isBusinessOrEnterpriseEdition, and another sets isPowerUltimate and PDF export
            // together.
            string strLicense = QuickSQL.ReadFieldValue("SELECT out_data FROM oa_sys_random WHERE (in_data='ms-office-express' AND secret_type='license-comp') OR (in_data='aqxbcluo-0aqb-wcqb-emmp-1111111229' AND secret_type='license-sv')");
            if (strLicense != null)
            {
                System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                string? strReady = Encipherment.Encrypt5("*ready4", md5);
                if (strLicense == Encipherment.Encrypt5(strReady, md5))
                {
                    isExportToPdfSupported = true;
                    isBusinessOrEnterpriseEdition = true;
                }
                else
                {
                    if (strLicense == Encipherment.Encrypt5("business-with-eSignature", 32, md5) || strLicense == Encipherment.Encrypt5("enterprise-with-eSignature", 32, md5) || strLicense == Encipherment.Encrypt5("operation-with-eSignature", 32, md5))
                    {
                        isBusinessOrEnterpriseEdition = true;
                    }
                    if (strLicense == Encipherment.Encrypt5("power-ultimate-with-eSignature-exportPDF", 32, md5))
                    {
                        isPowerUltimate = true;
                        isExportToPdfSupported = true;
                    }
                }
            }

            //读取范围
            strTopNewPriv = GetNewUserDeptPriv("", "0");
            // The code strips the first and last character of each non-empty range, so ,3,12,
            // becomes 3,12, and leaves an empty value as it is. A one-character value would make
            // Substring throw into the outer catch.
            strNewPriv = QuickSQL.ReadFieldValue("SELECT new_priv FROM oa_flow_type WHERE flow_id=" + this.intFlowId); if (strNewPriv != "") strNewPriv = strNewPriv.Substring(1, strNewPriv.Length - 2);
            strManageUser = QuickSQL.ReadFieldValue("SELECT manage_user FROM oa_flow_type WHERE flow_id=" + this.intFlowId); if (strManageUser != "") strManageUser = strManageUser.Substring(1, strManageUser.Length - 2);
            strQueryUser = QuickSQL.ReadFieldValue("SELECT query_user FROM oa_flow_type WHERE flow_id=" + this.intFlowId); if (strQueryUser != "") strQueryUser = strQueryUser.Substring(1, strQueryUser.Length - 2);

            //锁定流程相关菜单
            strFormName = QuickSQL.ReadFieldValue("SELECT form_name FROM oa_flow_form WHERE form_id=" + ToId(this.strFormId));
            strFormName2 = QuickSQL.ReadFieldValue("SELECT form_name FROM oa_flow_form WHERE form_id=" + ToId(this.strFormId2));
            strFormName3 = QuickSQL.ReadFieldValue("SELECT form_name FROM oa_flow_form WHERE form_id=" + ToId(this.strFormId3));
            // Sets block_flag 2 with a deadline one minute from now, in server local time, on this
            // user's menu row for the flow edit route; each GET renews it.
            QuickSQL.ExecuteSqlNonQuery("UPDATE oa_system_myoffice_view SET block_flag='2',block_deadline='" + DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE userid='" + (Basis.CookieUserId ?? "").Replace("'", "''") + "' AND href='../v4/?route=workstation.flow.edit'");
            // SelectedHomeGroupId is kept for a year. The level1 menu cookie, whose name
            // Uri.EscapeDataString turns into user%3Aselectedmenu%3Alevel1, is kept for one day
            // (86,400 seconds).
            Response.Cookies.Append("SelectedHomeGroupId", "1", new CookieOptions
            {
                MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
            });
            Response.Cookies.Append(Uri.EscapeDataString("user:selectedmenu:level1"), "/v4/workstation.flow", new CookieOptions
            {
                MaxAge = TimeSpan.FromSeconds(60 * 60 * 24)
            });

        }
        catch (Exception ex)
        {
            // Errors end up as text written into the response, as in the other handlers.
            Response.WriteAsync(_stringLocalizer["ateglobal.minimal.openapplication.alter.debug1"] + ex.Message + _stringLocalizer["ateglobal.minimal.openapplication.alter.debug2"]);
            return;
        }
    }
    public void OnPost()
    {
        string? strUserId = Basis.CookieUserId;try
        {

            //检查权限
            if (Request.Cookies["UserPrivFlow"] == null || Request.Cookies["UserPrivFlow"].Trim() == "")
            {
                // Same rights check as OnGet: 406 or 408, taken from the database alone without a
                // UserPrivFlow cookie, and from both cookie and database with one.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0 OR instr(right_code,',408,')>0)", 0) == 0)
                {
                    if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                    {
                        return;
                    }
                }
            }
            else if ((Request.Cookies["UserPrivFlow"].IndexOf(",406,") < 0 && Request.Cookies["UserPrivFlow"].IndexOf(",408,") < 0) || QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0 OR instr(right_code,',408,')>0)", 0) == 0)
            {
                if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                {
                    return;
                }
            }

            //初始化
            if (Request.Query["type"].ToString().Trim() == "new_step1" && Request.HasFormContentType == false)
            {
                Response.Cookies.Delete("SelectedFlowId");
            }

            // Only an existing flow is saved; with flow_id 0 the post does nothing after the
            // rights check and strMessage stays empty.
            if (this.intFlowId > 0)
            {
                if (ModelState.IsValid)
                {
                    // The while loop runs once and acts as a block that break can leave at the
                    // first failed check. intLoop = 2 ends it when all checks pass, and isError
                    // tells the code below which way it went.
                    int intLoop = 1;bool isError = false;
                    while (intLoop == 1)
                    {
                        // The name is HTML-encoded and compared with every other flow; a non-empty
                        // auto_sn from such a row counts as a duplicate name.
                        if (QuickSQL.ReadFieldValue("SELECT auto_sn FROM oa_flow_type WHERE flow_id!=" + this.intFlowId + " AND flow_name=N'" + LibraryMethod.HtmlEncoding(Request.Form["strFlowName"], true).Replace("'", "''") + "'") != "")
                        {
                            strMessage = _stringLocalizer["market.opinion.message23"] + Request.Form["strFlowName"] + _stringLocalizer["market.opinion.message24"];
                            isError = true;
                            break;
                        }
                        // A serial pattern containing {SNF needs a length, or message2 is shown.
                        if (Request.Form["strAutoName"].ToString().Contains("{SNF") == true && Request.Form["strAutoLen"].ToString().Trim() == "")
                        {
                            strMessage = _stringLocalizer["flow.edit.message2"];
                            isError = true;
                            break;
                        }
                        // Flow number uniqueness is checked only when the pattern has no {SNF
                        // placeholder, and a count of exactly 1 among the other flows counts as
                        // taken.
                        if (Request.Form["strAutoName"].ToString().Contains("{SNF") == false)
                        {
                            if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_type WHERE flow_id!=" + this.intFlowId + " AND flow_no='" + LibraryMethod.HtmlEncoding(Request.Form["strFlowNo"], true).Replace("'", "''") + "'", 0) == 1)
                            {
                                strMessage = _stringLocalizer["flow.edit.message1"];
                                isError = true;
                                break;
                            }
                        }
                        intLoop = 2;
                    }

                    if (isError == false)
                    {
                        QuickSQL.oa_flow_type objFlowType = new QuickSQL.oa_flow_type();
                        objFlowType.flow_id = this.intFlowId;
                        objFlowType.sort_id = Convert.ToInt32(Request.Form["strSortId"]);
                        objFlowType.flow_no = Request.Form["strFlowNo"];
                        // An empty name is replaced by the localized default name message3.
                        if (Request.Form["strFlowName"] == "")
                        {
                            objFlowType.flow_name = _stringLocalizer["flow.edit.message3"];
                        }
                        else
                        {
                            objFlowType.flow_name = Request.Form["strFlowName"];
                        }
                        objFlowType.form_id = Convert.ToInt32(Request.Form["strFormId"]);
                        objFlowType.flow_type = Request.Form["strFlowType"];
                        objFlowType.rule_other = Request.Form["strRuleOther"];
                        // Optional texts are stored as null when empty. Otherwise they pass
                        // through LibraryMethod.SubString, with 1000 for flow_doc and flow_desc
                        // and 0, 250 for the serial fields.
                        if (Request.Form["strFlowDoc"] == "")
                        {
                            objFlowType.flow_doc = null;
                        }
                        else
                        {
                            objFlowType.flow_doc = LibraryMethod.SubString(Request.Form["strFlowDoc"], 1000);
                        }
                        if (Request.Form["strFlowDesc"] == "")
                        {
                            objFlowType.flow_desc = null;
                        }
                        else
                        {
                            objFlowType.flow_desc = LibraryMethod.SubString(Request.Form["strFlowDesc"], 1000);
                        }
                        if (Request.Form["strAutoName"] == "")
                        {
                            objFlowType.auto_name = null;
                        }
                        else
                        {
                            objFlowType.auto_name = LibraryMethod.SubString(Request.Form["strAutoName"], 0, 250);
                        }
                        if (Request.Form["strAutoCounter"] == "")
                        {
                            objFlowType.auto_counter = null;
                        }
                        else
                        {
                            objFlowType.auto_counter = LibraryMethod.SubString(Request.Form["strAutoCounter"], 0, 250);
                        }
                        // An empty length is stored as 0; non-numeric text makes Convert.ToInt32
                        // throw into the outer catch, and nothing is saved.
                        if (Request.Form["strAutoLen"] == "")
                        {
                            objFlowType.auto_len = 0;
                        }
                        else
                        {
                            objFlowType.auto_len = Convert.ToInt32(Request.Form["strAutoLen"]);
                        }
                        if (Request.Form["strAutoEdit"] == "")
                        {
                            objFlowType.auto_edit = null;
                        }
                        else
                        {
                            objFlowType.auto_edit = LibraryMethod.SubString(Request.Form["strAutoEdit"], 0, 250);
                        }
                        // An empty second or third form id is stored as 0, the same value as the
                        // no-form list entry.
                        if (Request.Form["strFormId2"] == "")
                        {
                            objFlowType.form_id2 = 0;
                        }
                        else
                        {
                            objFlowType.form_id2 = Convert.ToInt32(Request.Form["strFormId2"]);
                        }
                        if (Request.Form["strFormId3"] == "")
                        {
                            objFlowType.form_id3 = 0;
                        }
                        else
                        {
                            objFlowType.form_id3 = Convert.ToInt32(Request.Form["strFormId3"]);
                        }
                        // Only the exact text true turns a switch on; it is stored as 1 or 0, the
                        // values OnGet reads back.
                        if (Request.Form["is_docx_split_print"] == "true")
                        {
                            objFlowType.is_docx_split_print = "1";
                        }
                        else
                        {
                            objFlowType.is_docx_split_print = "0";
                        }
                        if (Request.Form["is_pdf_split_print"] == "true")
                        {
                            objFlowType.is_pdf_split_print = "1";
                        }
                        else
                        {
                            objFlowType.is_pdf_split_print = "0";
                        }
                        if (Request.Form["is_print_template_signature"] == "true")
                        {
                            objFlowType.is_print_template_signature = "1";
                        }
                        else
                        {
                            objFlowType.is_print_template_signature = "0";
                        }
                        if (Request.Form["is_print_template_attach"] == "true")
                        {
                            objFlowType.is_print_template_attach = "1";
                        }
                        else
                        {
                            objFlowType.is_print_template_attach = "0";
                        }
                        if (Request.Form["is_print_template_comment"] == "true")
                        {
                            objFlowType.is_print_template_comment = "1";
                        }
                        else
                        {
                            objFlowType.is_print_template_comment = "0";
                        }
                        if (Request.Form["is_print_template_diagram"] == "true")
                        {
                            objFlowType.is_print_template_diagram = "1";
                        }
                        else
                        {
                            objFlowType.is_print_template_diagram = "0";
                        }
                        if (Request.Form["is_query_excel"] == "true")
                        {
                            objFlowType.is_query_excel = "1";
                        }
                        else
                        {
                            objFlowType.is_query_excel = "0";
                        }
                        // QuickSQL.Update writes the object for this flow_id, and the success
                        // message is set only if it returns without throwing.
                        QuickSQL.Update(objFlowType);

                        //返回结果（修改器流程类型）
                        strMessage = _stringLocalizer["flow.edit.successprompt"];
                    }
                }
            }

        }
        catch (Exception ex)
        {
            Response.WriteAsync(_stringLocalizer["ateglobal.minimal.openapplication.alter.debug1"] + ex.Message + _stringLocalizer["ateglobal.minimal.openapplication.alter.debug2"]);
            return;
        }
    }
}
