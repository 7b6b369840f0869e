/*
 * Lists rows of FORMS_CREATE whose FIELD11 starts with the optional keyword, ordered by FIELD11,
 * into dtbCreate, with TotalItems holding the full match count. The view's per-row helpers resolve
 * user ids to space-separated names, build department paths, look up form titles in per-flow
 * tables, build a form link from a decrypted cookie segment, and double-hash form passwords.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.flow.config.openforms
{
    [Authorize]
    public class createModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<createModel> _stringLocalizer;
        public long TotalItems = 0;
        public DataTable dtbCreate;
        public string strMessage = "";

        public createModel(Microsoft.Extensions.Localization.IStringLocalizer<createModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            int intCount;
            // Doubling quotes keeps the keyword inside the SQL literal. A null keyword yields like
            // '%', which matches every non-null FIELD11.
            string strKeyword = Brasator.Web.FormValue.ValString(Request, "keyword")?.Replace("'", "''");
            string strSearch = "";
            if (strKeyword != "")
                strSearch = @"where t1.FIELD11 like '" + strKeyword + @"%' ";
            string strOrder = @"order by t1.FIELD11 ";

            string strField = "t1.form_run_id,t1.form_id,t1.flow_id,t1.run_id,t1.field11,t1.create_user,t1.create_date";
            string strSql = @"select ";
            strSql = @"select " + strField + @" from FORMS_CREATE t1 " + strSearch + strOrder;
            System.Data.DataTable dtbCreateAll = DbHelperSQL.Query(strSql).Tables[0];

            intCount = dtbCreateAll.Rows.Count;
            TotalItems = intCount;

            var strFieldColumn = "form_run_id,FORM_ID,FLOW_ID,RUN_ID,FIELD11,CREATE_USER,CREATE_DATE";
            // Page 1 with a page size of 10000 is requested over the listed columns; TotalItems
            // still reports the unpaged count.
            dtbCreate = Brasator.Data.PagingDataHelper.PagingDataTable(ref dtbCreateAll, 1, 10000, strFieldColumn); // not pagination in current design order by FIELD11
        }

        /// <summary>
        /// Each matched id adds its trimmed name plus a space; unmatched ids are skipped, and no
        /// matches give "".
        /// </summary>
        public string GetUserNames(string userIds)
        {
            string userName = "";
            string s = "";
            string r;
            string s2;
            string[] arrUserIds = userIds.Split(',');
            for (int k = 0; k < arrUserIds.Length; k++)
            {
                ExpressOA.Base.DatabaseOAEntities db = new ExpressOA.Base.DatabaseOAEntities();
                var objAccount = from user in db.User
                                 join ua in db.UserAccount
                                 on user.USER_NAME equals ua.USER_NAME
                                 where user.USER_ID == arrUserIds[k]
                                 select user.USER_NAME;

                if (objAccount.Any())
                {
                    r = "";
                    s2 = "";
                    r += ",";
                    r += objAccount.First();
                    s = new string(r.Where(c => !char.IsControl(c)).ToArray());
                    int idx = s.IndexOf(",");
                    if (idx >= 0) s = s.Substring(idx + 1);
                    int cutIndex = s.IndexOf("&nbsp");
                    if (cutIndex >= 0) s = s.Substring(cutIndex + 5);

                    s2 += s;
                    userName += s2 + " ";
                }
            }
            return userName;
        }

        /// <summary>
        /// Builds "Parent_Child" paths by prepending each ancestor's name until PARENT_ID is 0 or
        /// no row matches. Visited rows are deleted from the caller's table after the recursion
        /// returns, so that table is altered for later calls.
        /// </summary>
        public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
        {
            System.Data.DataRow[] readrows;
            readrows = dtbDepartment.Select("DEPARTMENT_ID=" + deptId);
            if (readrows.Length > 0)
            {
                if (Convert.ToInt32(readrows[0]["PARENT_ID"]) != 0)
                {
                    if (deptName != "")
                        deptName = readrows[0]["DEPARTMENT_NAME"].ToString() + "_" + deptName;
                    else
                        deptName = readrows[0]["DEPARTMENT_NAME"].ToString();
                    PrentDeptName(Convert.ToInt32(readrows[0]["PARENT_ID"]), ref deptName, dtbDepartment);
                }
                else
                {
                    if (deptName != "")
                        deptName = readrows[0]["DEPARTMENT_NAME"].ToString() + "_" + deptName;
                    else
                        deptName = readrows[0]["DEPARTMENT_NAME"].ToString();
                }
                readrows[0].Delete();
            }
        }

        /// <summary>
        /// When no FORMS_FLOW_FORM_&lt;flow id&gt; table exists, the form id itself is returned.
        /// Otherwise the result is the FORM_TITLE of the matching SETTING_ID, or "" on a null
        /// result.
        /// </summary>
        public string FormName(string strFlowId, string strFormId)
        {
            string strResult = "";
            string strTable = "FORMS_FLOW_FORM_" + strFlowId;
            if (!DbHelperSQL.Exists(@"SELECT TOP 1 * FROM information_schema.tables WHERE table_name='" + strTable.Replace("'", "''") + @"'"))
                return strFormId;
            string strSql = @"select FORM_TITLE from " + strTable + @" where SETTING_ID='" + strFormId?.Replace("'", "''") + @"'";
            Object objResult = Brasator.Data.DataProvider.ExecuteScalar(CommandType.Text, strSql);
            if (objResult != null)
                strResult = objResult.ToString();
            return strResult;
        }

        public string FormsUrl(string strFormsRandom)
        {
            // Decrypts segment index 3 of the '#'-split cookie with this page's key and appends
            // formsRandom as a query parameter. A missing cookie or too few segments throws.
            string strUrl = Brasator.Security.CryptographyHelper.Decrypt(Request.Cookies["__JSL_Clearance__"].Split("#")[3], "YOUR_CREATE_FORMS_URL_KEY") + "?formsRandom=" + strFormsRandom;
            return strUrl;
        }

        /// <summary>
        /// "1" means MD5 applied twice and "2" means SHA-256 applied twice. Other values, and any
        /// hashing exception, leave the input as the result.
        /// </summary>
        public string FormsVerify(string strFormsVerifyType, string strFormsPassword)
        {
            string strResult = strFormsPassword;
            try
            {
                if (strFormsVerifyType == "1")
                    strResult = Brasator.Security.VerificationHelper.GetMD5String32(Brasator.Security.VerificationHelper.GetMD5String32(strFormsPassword));
                else if (strFormsVerifyType == "2")
                    strResult = Brasator.Security.VerificationHelper.GetSHA256String(Brasator.Security.VerificationHelper.GetSHA256String(strFormsPassword));
            }
            catch
            {
            }
            return strResult;
        }
    }
}
