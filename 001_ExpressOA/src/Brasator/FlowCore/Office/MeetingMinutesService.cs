/*
 * Builds an in-memory table of one meeting's minutes from MeetingMinutesDao, optionally keeping
 * only those whose content contains the filter text, and returns it as a data reader together with
 * its row count. It also works out each record's attachment folders under the attachment path and
 * moves uploaded images and files from a temporary upload directory into them.
 */
namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 会议纪要列表（经 MeetingMinutesDao）
    /// </summary>
    public class MeetingMinutesService
    {
        /// <summary>
        /// 会议的纪要：读取器的列为 Id, MeetingId, Participant（作者编号）, Content, CreateTime, UpdateTime, Truename（作者姓名），
        /// rowCount 为行数；filter 不为空时只列内容含有该文字的纪要
        /// </summary>
        public void GetList(ref IDataReader reader, ref int rowCount, long meetingId, string filter)
        {
            // The column order must match the value order in Rows.Add below; Truename is filled
            // from data.UserName.
            DataTable dtb = new DataTable();
            dtb.Columns.Add("Id", typeof(long));
            dtb.Columns.Add("MeetingId", typeof(long));
            dtb.Columns.Add("Participant", typeof(long));
            dtb.Columns.Add("Content", typeof(string));
            dtb.Columns.Add("CreateTime", typeof(DateTime));
            dtb.Columns.Add("UpdateTime", typeof(DateTime));
            dtb.Columns.Add("Truename", typeof(string));
            foreach (MeetingMinutesData data in MeetingMinutesDao.GetAll(meetingId))
            {
                // A null or empty filter keeps every row. Null content counts as empty, so it
                // never matches a non-empty filter. Matching ignores case, e.g. filter "budget"
                // matches "Budget review".
                if (string.IsNullOrEmpty(filter) || (data.Content ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    dtb.Rows.Add(data.Id, data.MeetingId, data.Participant, data.Content ?? "", data.CreateTime, data.UpdateTime, data.UserName);
            }
            // Counts the rows left after filtering, not everything the dao returned.
            rowCount = dtb.Rows.Count;
            reader = dtb.CreateDataReader();
        }

        /// <summary>
        /// 纪要文件的目录（folder 为 clientimg 或 file）
        /// </summary>
        public static string GetFolder(string folder, long recordId)
        {
            // For example, folder "file" and record 42 give AttachmentPath +
            // "/attachment_repair/file/42".
            return ExpressOA.Common.SystemConfig.AttachmentPath + "/attachment_repair/" + folder + "/" + recordId;
        }

        /// <summary>
        /// 把上传临时目录（SystemConfig.TempPath，编号 tempGuid）中的图片与文件移入纪要的目录
        /// </summary>
        public static void MoveTempFiles(string tempGuid, long recordId)
        {
            // If OfficeStorage.ValidateTempId rejects the temp id, or recordId is zero or
            // negative, nothing on disk is touched.
            if (!OfficeStorage.ValidateTempId(tempGuid) || recordId <= 0)
                return;
            // TempPath is a template; its {guid} placeholder is replaced by tempGuid.
            string tempPath = ExpressOA.Common.SystemConfig.TempPath.Replace("{guid}", tempGuid);
            foreach (string folder in new[] { "clientimg", "file" })
                ExpressOA.Common.MyIO.MoveDir(Path.Combine(tempPath, folder), GetFolder(folder, recordId));
            // The temp directory is removed recursively after both moves, together with anything
            // still left in it.
            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);
        }
    }
}
