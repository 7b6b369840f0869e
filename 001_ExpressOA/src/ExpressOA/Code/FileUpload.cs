/*
 * Connects the older attachment calls to CmsPosts. The numeric text passed as guid or temp guid is
 * parsed as a post id, and non-numeric text makes each call return without doing anything. Files
 * arrive as a JSON array of Base64 items and are saved one by one; deletions name files by their
 * guid.
 */
using System.Text;
using ExpressOA.Models;
using Newtonsoft.Json.Linq;

namespace ExpressOA.Code
{
    /// <summary>
    /// 文章附件：编号（guid 参数）为文章编号，文件经 ExpressOA.Models.CmsPosts 保存
    /// </summary>
    public static class FileUpload
    {
        /// <summary>
        /// 文章的附件清单（表格行 HTML）
        /// </summary>
        public static string getUpfileNew(string strGuid, string strModule)
        {
            // A non-numeric id gives an empty list rather than an error.
            if (!long.TryParse(strGuid, out long postId))
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in CmsPosts.Files(postId).Rows)
                sb.Append("<tr data-fileguid=\"" + row["file_guid"] + "\"><td>" + System.Net.WebUtility.HtmlEncode(Convert.ToString(row["name"])) + "</td></tr>");
            return sb.ToString();
        }

        /// <summary>
        /// 保存表单提交的文件：JSON 数组，每项 {"name", "type", "data"（Base64 内容）}；返回保存的个数
        /// </summary>
        public static int SaveDataFile(DataHelper dataHelper, string strJson, string strTable, string strType, string strItemId, string strTempGuid, string strUser, int intBatch)
        {
            if (!long.TryParse(strTempGuid, out long postId) || string.IsNullOrWhiteSpace(strJson))
                return 0;
            int intCount = 0;
            // Items are saved one at a time, so a bad Base64 value throws FormatException after
            // earlier items are already stored. A missing data field saves an empty file, and text
            // that is not a JSON array makes JArray.Parse throw.
            foreach (JToken file in JArray.Parse(strJson))
            {
                CmsPosts.SaveFile(postId, (string)file["name"], (string)file["type"], Convert.FromBase64String((string)file["data"] ?? ""));
                intCount++;
            }
            return intCount;
        }

        /// <summary>
        /// 删除文章的文件：strDeleteFile 为逗号分隔的文件 guid
        /// </summary>
        public static void DeleteDataFile(string strItemId, string strTempGuid, string strUser, string strDeleteFile, string strCookiePath)
        {
            if (!long.TryParse(strTempGuid, out long postId))
                return;
            // Example: "a, ,b" deletes a and b; entries that are blank after trimming are dropped.
            foreach (string strFileGuid in (strDeleteFile ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                CmsPosts.DeleteFile(postId, strFileGuid);
        }

        /// <summary>
        /// 清除已标记删除的文章文件记录
        /// </summary>
        public static void DeleteOldFile(long intItemId, string strType)
        {
            // Removes every flagged cms attachment row, not only those of one post or type.
            Brasator.FlowCore.Data.SqlHelper.ExecuteNonQuery(Base.Common.InitConnectString(), CommandType.Text,
                "DELETE FROM org_attachment WHERE attach_type = 'cms' AND delete_flag");
        }
    }
}
