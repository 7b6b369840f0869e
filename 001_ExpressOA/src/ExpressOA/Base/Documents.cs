/*
 * Gathers basic system information for display and deletes flow runs. GetBasicInfo fills a fixed
 * ten-slot array from the organization table, the running assembly's version and LicenseEdition.
 * LicenseEdition compares the stored license value with Encipherment.Encrypt5 results for each
 * edition phrase. WriteLogDeletedFlowRun passes deletion to FlowRunDao and turns its result into 1
 * or 0.
 */
using System.Reflection;
using System.Security.Cryptography;

namespace ExpressOA.Base
{
    /// <summary>
    /// 系统信息与流程数据日志
    /// </summary>
    public static class Documents
    {
        /// <summary>
        /// 系统基本信息：[0] 机构名称，[1] 版本号，[8] 版本类别（由授权决定："0" 无授权/基本版，"2" 商业版，
        /// "3" 企业版或运营版，"4" 旗舰版；其余各项保留为空）
        /// </summary>
        public static string[] GetBasicInfo()
        {
            string[] arrInfo = new string[10];
            // Every slot starts as "", so reserved positions are empty strings and never null.
            Array.Fill(arrInfo, "");
            arrInfo[0] = QuickSQL.ReadFieldValue("SELECT name FROM org_sys_org WHERE org_id = 1");
            // Takes the version of the assembly running this code, or "" when it has none.
            arrInfo[1] = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
            arrInfo[8] = LicenseEdition();
            return arrInfo;
        }

        /// <summary>
        /// 授权记录（oa_sys_random）对应的版本类别；没有授权或授权不符时为 "0"
        /// </summary>
        public static string LicenseEdition()
        {
            // Reads one license value stored under either of two key combinations. "" means none
            // is stored.
            string strLicense = QuickSQL.ReadFieldValue("SELECT out_data FROM oa_sys_random WHERE (in_data='ms-office-express' AND secret_type='license-comp') OR (in_data='aqxbcluo-0aqb-wcqb-emmp-1111111229' AND secret_type='license-sv')");
            if (strLicense == "")
            {
                return "0";
            }
            // The same MD5 instance is passed to every Encrypt5 call.
            MD5 md5 = MD5.Create();
            // Checks run from the highest edition down and the first match wins. A value that
            // matches none gives "0".
            if (strLicense == Encipherment.Encrypt5("power-ultimate-with-eSignature-exportPDF", 32, md5))
            {
                return "4";
            }
            if (strLicense == Encipherment.Encrypt5("enterprise-with-eSignature", 32, md5) || strLicense == Encipherment.Encrypt5("operation-with-eSignature", 32, md5))
            {
                return "3";
            }
            if (strLicense == Encipherment.Encrypt5("business-with-eSignature", 32, md5))
            {
                return "2";
            }
            return "0";
        }

        /// <summary>
        /// 删除一项工作（及其步骤）并记入日志；成功返回 1，没有该工作返回 0
        /// </summary>
        public static int WriteLogDeletedFlowRun(int intRunId, string strUserId)
        {
            // Maps the boolean from FlowRunDao.Delete to 1 or 0 for callers that expect a count.
            return Brasator.FlowCore.FlowRunDao.Delete(intRunId, strUserId) ? 1 : 0;
        }
    }
}
