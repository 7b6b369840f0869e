/*
 * Lists rows of FORMS_COLLECT whose item name starts with the optional keyword, ordered by
 * collect_id, into dtbCollect, with TotalItems holding the full match count. The other methods are
 * helpers the view calls per row. FormsUrl builds a link from a decrypted cookie segment,
 * GetUserNames joins account names with spaces, PrentDeptName builds an underscore-joined
 * department path, and FormName reads a form title from a per-flow table. FormsVerify applies a
 * double hash to a password, and CombineUri resolves a relative URI against a base.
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
    public class collectModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<collectModel> _stringLocalizer;
        public long TotalItems = 0;
        public DataTable dtbCollect;
        public string strMessage = "";

        public collectModel(Microsoft.Extensions.Localization.IStringLocalizer<collectModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            int intCount;
            // Quotes are doubled for the SQL literal. A null keyword still builds the filter and
            // becomes like '%', which matches every non-null item name.
            string strKeyword = Brasator.Web.FormValue.ValString(Request, "keyword")?.Replace("'", "''");
            string strSearch = "";
            if (strKeyword != "")
                strSearch = @" where t1.ITEM_NAME like '" + strKeyword + @"%' ";
            string strOrder = @" order by t1.collect_id ";

            string strField = "t1.collect_id,t1.flow_id,t1.flow_name,t1.item_id, t1.item_name,t1.collect_code,t1.creator,t1.create_date,t1.delete_user";
            string strSql = @"select ";
            strSql = @"select " + strField + @" from FORMS_COLLECT t1 " + strSearch + strOrder;
            System.Data.DataTable dtbCollectAll = DbHelperSQL.Query(strSql).Tables[0];

            intCount = dtbCollectAll.Rows.Count;
            TotalItems = intCount;

            string strFieldColumn = "collect_id,FLOW_ID,FLOW_NAME,ITEM_ID,ITEM_NAME,COLLECT_CODE,CREATOR,CREATE_DATE,DELETE_USER";
            dtbCollect = Brasator.Data.PagingDataHelper.PagingDataTable(ref dtbCollectAll, 1, 10000, strFieldColumn); // not pagination in current design
        }

        public string FormsUrl(string strFormsRandom)
        {
            // 分隔符如果是^则不能出正确结果，因为它是特殊字符要用\^分隔，|经过测试仍不能拆分，最终定为#号^#号没改之前
            string strUrl = Brasator.Security.CryptographyHelper.Decrypt(Request.Cookies["__JSL_Clearance__"].Split("#")[3], "YOUR_COLLECT_FORMS_URL_KEY") + "?formsRandom=" + strFormsRandom;
            return strUrl;
        }

        /// <summary>
        /// Appends each resolved name followed by a space, so "Ann Bob " is returned for two
        /// matches and "" when none match. The &amp;nbsp and comma trimming works as in the other
        /// listing pages.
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
        /// Walks up the department tree, putting each level's name in front with "_". For Sales
        /// (parent 2) under Head (parent 0), starting from "", the result is "Sales" and then
        /// "Head_Sales". The walk stops at PARENT_ID 0 or at an id not in the table. Each visited
        /// row is deleted after its parents are handled, so later Select calls on the same table no
        /// longer see it.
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
        /// Returns strFormId unchanged when the table FORMS_FLOW_FORM_&lt;flow id&gt; does not
        /// exist. Otherwise it returns FORM_TITLE for the matching SETTING_ID, or "" when the
        /// lookup yields null.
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

        /// <summary>
        /// Type "1" hashes with MD5 twice and type "2" with SHA-256 twice. Any other type, or an
        /// exception during hashing, returns the password unchanged.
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
        /// <summary>
        /// Uses standard Uri resolution. A base path ending in "/forms/view" combined with "edit"
        /// replaces the last segment, while a base ending in "/" appends to it. A non-absolute base
        /// throws a UriFormatException.
        /// </summary>
        public string CombineUri(string baseUri, string relativeUri)
        {
            Uri baseUriX = new(baseUri);
            Uri resultUri = new(baseUriX, relativeUri);
            return resultUri.ToString();
        }
    }
}
