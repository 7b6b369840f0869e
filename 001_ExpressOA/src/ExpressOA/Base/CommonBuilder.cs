/*
 * Serves attachment and calendar pages for the user described by a HostConfig. Every attachment
 * lookup by file GUID goes through GetAllowedFile, which returns a row only for the uploader or
 * for a user that OfficeFileAccessId lists for that attachment id. Calendar reads and writes go
 * through OfficeCalendarDao. Updates and deletes first go through GetOwnEvent, which admits the
 * event's owner or the user recorded as its manager. AddEvent records the current user as manager
 * when adding to someone else's calendar, and that is what later lets them edit the event.
 */
using System.Globalization;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.AspNetCore.StaticFiles;

namespace ExpressOA.Base
{
    /// <summary>
    /// 附件与日程页面的公用方法：附件只给上传者本人和被允许的用户（OfficeFileAccessId）
    /// </summary>
    public class CommonBuilder
    {
        /// <summary>
        /// Supplies the current user's id, name, department and IP address for each access check
        /// and each inserted row.
        /// </summary>
        private readonly HostConfig hostConfig;
        /// <summary>
        /// Stored as the EventType of events added by AddEvent. It is null when the one-argument
        /// constructor is used.
        /// </summary>
        private readonly string strModuleName;
        private readonly string strConnectionName;

        /// <summary>
        /// Leaves the module and connection names null.
        /// </summary>
        public CommonBuilder(HostConfig hostConfig) : this(hostConfig, null, null)
        {
        }

        public CommonBuilder(HostConfig hostConfig, string moduleName, string connName)
        {
            this.hostConfig = hostConfig;
            strModuleName = moduleName;
            strConnectionName = connName;
        }

        /// <summary>
        /// 文件的 MIME 类型（按扩展名）
        /// </summary>
        public static string GetFileContentType(string strExt)
        {
            // The provider looks up by file name, so the extension gets an "x" prefix: ".pdf"
            // becomes "x.pdf" and maps to application/pdf. An extension without its dot, such as
            // "pdf", becomes "xpdf" and falls back to application/octet-stream.
            return new FileExtensionContentTypeProvider().TryGetContentType("x" + strExt, out string strType) ? strType : "application/octet-stream";
        }

        /// <summary>
        /// 当前用户可以打开的附件行（上传者本人，或显示过该附件的用户）
        /// </summary>
        private DataRow GetAllowedFile(string strGuid)
        {
            // An empty GUID skips the query and is treated like an unknown file.
            DataTable dtb = string.IsNullOrEmpty(strGuid) ? null : OfficeFilesDao.SelectByFileGuid(strGuid);
            if (dtb == null || dtb.Rows.Count == 0)
            {
                return null;
            }
            // Only the first matching row is checked.
            DataRow dr = dtb.Rows[0];
            // The uploader is matched by string user id; otherwise OfficeFileAccessId decides by
            // user and attachment id. To callers, a refusal looks the same as a missing file.
            return Convert.ToString(dr["user_id"]) == hostConfig.UserId || OfficeFileAccessId.Contains(hostConfig.UserId, Convert.ToString(dr["attachment_id"])) ? dr : null;
        }

        /// <summary>
        /// 附件信息：[0] 为 "文件编号.扩展名"，[5] 为文件名；无权打开时没有行
        /// </summary>
        public Task<DataTable> GetAttachmentInfoAsync(string strGuid)
        {
            DataTable dtb = new();
            // All seven columns are added even when access is refused, so callers always get the
            // same schema and can test Rows.Count.
            foreach (string strColumn in new[] { "file_key", "file_guid", "attachment_id", "attach_type", "content_type", "name", "content_length" })
            {
                dtb.Columns.Add(strColumn);
            }
            if (GetAllowedFile(strGuid) is DataRow dr)
            {
                string strName = Convert.ToString(dr["name"]);
                // file_key joins the GUID with the name's extension without its dot. Name
                // "report.pdf" gives "{guid}.pdf", and a name with no extension gives "{guid}.".
                dtb.Rows.Add(dr["file_guid"] + "." + Path.GetExtension(strName).TrimStart('.'), dr["file_guid"], dr["attachment_id"], dr["attach_type"], dr["content_type"], strName, dr["content_length"]);
            }
            return Task.FromResult(dtb);
        }

        /// <summary>
        /// 附件文件全路径；无权打开时为 null
        /// </summary>
        public Task<string> GetAttachmentPathAsync(string strGuid)
        {
            // Access is checked before OfficeStorage resolves the path, so a refused or unknown
            // GUID returns null.
            return Task.FromResult(GetAllowedFile(strGuid) is DataRow dr ? OfficeStorage.GetFilePath(dr) : null);
        }

        /// <summary>
        /// 登记已存入临时目录的上传文件（附件编码为临时编号，类型 temp）
        /// </summary>
        public Task UploadTempFileToDbAsync(string strTempId, string strFileName)
        {
            // Path.GetFileName keeps only the last path segment of each value, so "a/b.txt"
            // becomes "b.txt" before it is combined with the temp folder.
            string strTempGuid = Path.GetFileName(strTempId), strName = Path.GetFileName(strFileName);
            FileInfo file = new(Path.Combine(OfficeStorage.GetTempPath(strTempGuid), strName));
            // The temp id is registered for this user before the file row is written.
            // MoveTempFiles later accepts only temp rows that belong to the same user.
            OfficeTempId.Add(hostConfig.UserId, strTempGuid);
            // The row files the upload under the temp id with type "temp". ContentLength is 0 when
            // the file is not on disk.
            OfficeFilesDao.Insert(new OfficeFilesData
            {
                AttachmentId = strTempGuid, AttachType = "temp", Name = strName, UserId = hostConfig.UserId, UserName = hostConfig.UserName,
                DeptName = hostConfig.DeptName, AddTime = DateTime.Now, AddIp = hostConfig.IpAddress,
                ContentType = GetFileContentType(file.Extension), ContentLength = file.Exists ? file.Length : 0
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// 用户姓名（登录帐号查找），没有时为空
        /// </summary>
        public string GetUserName(string strUserId)
        {
            // An empty id skips the lookup and returns "".
            DataTable dtb = string.IsNullOrEmpty(strUserId) ? null : UserDao.SelectByUserId(strUserId);
            return dtb != null && dtb.Rows.Count > 0 ? Convert.ToString(dtb.Rows[0]["user_name"]) : "";
        }

        /// <summary>
        /// 用户是否在当前用户的管理范围内
        /// </summary>
        public bool IsManagedUser(string strUserId)
        {
            // An unknown user, shown by an empty name, gives false without querying the management
            // scope.
            return GetUserName(strUserId) != "" && UserManagementScopeDao.IsUserInManagementScope(hostConfig.UserId, strUserId);
        }

        /// <summary>
        /// 用户的日程（日历控件的事件格式）
        /// </summary>
        public object GetEventsList(string strUserId)
        {
            // Each calendar row becomes one event object through ToEvent.
            return OfficeCalendarDao.SelectByUserId(strUserId).Rows.Cast<DataRow>().Select(ToEvent).ToList();
        }

        private static object ToEvent(DataRow dr)
        {
            // start and end use the "s" sortable pattern yyyy-MM-ddTHH:mm:ss. A NULL end_time
            // becomes null.
            return new
            {
                id = Convert.ToInt64(dr["event_id"]),
                title = Convert.ToString(dr["event_title"]),
                start = Convert.ToDateTime(dr["start_time"]).ToString("s"),
                end = dr["end_time"] == DBNull.Value ? null : Convert.ToDateTime(dr["end_time"]).ToString("s"),
                allDay = Convert.ToBoolean(dr["is_all_day"]),
                manager = Convert.ToString(dr["manager_user_name"])
            };
        }

        /// <summary>
        /// 当前用户自己的日程，或由其放入他人日历的日程
        /// </summary>
        private DataRow GetOwnEvent(long lngEventId)
        {
            // Only the first row is checked. The current user must be its user_id or its
            // manager_user_id; otherwise the result is null, which UpdateEvent and DeleteEvent
            // treat as not found.
            DataTable dtb = OfficeCalendarDao.SelectByEventId(lngEventId);
            return dtb.Rows.Count > 0 && (Convert.ToString(dtb.Rows[0]["user_id"]) == hostConfig.UserId || Convert.ToString(dtb.Rows[0]["manager_user_id"]) == hostConfig.UserId) ? dtb.Rows[0] : null;
        }

        public object GetEvent(long lngEventId)
        {
            // Returns null both for a missing event and for one the user may not open.
            return GetOwnEvent(lngEventId) is DataRow dr ? ToEvent(dr) : null;
        }

        /// <summary>
        /// 检查标题与时间（开始不晚于结束；没有结束时间时同开始时间）
        /// </summary>
        private static OfficeCalendarData ParseEvent(string strTitle, string strStartTime, string strEndTime, bool isAllDay)
        {
            // A blank title or an unparsable start time rejects the event.
            if (string.IsNullOrWhiteSpace(strTitle) || !TryParseTime(strStartTime, out DateTime dtStart))
            {
                return null;
            }
            // With no end time, the event ends when it starts.
            DateTime dtEnd = dtStart;
            // An unparsable end, or an end before the start, rejects the event. An end equal to
            // the start is accepted.
            if (!string.IsNullOrWhiteSpace(strEndTime) && (!TryParseTime(strEndTime, out dtEnd) || dtEnd < dtStart))
            {
                return null;
            }
            return new OfficeCalendarData { EventTitle = strTitle.Trim(), StartTime = dtStart, EndTime = dtEnd, IsAllDay = isAllDay };
        }

        private static bool TryParseTime(string strTime, out DateTime dtTime)
        {
            // Tries invariant-culture parsing first and then the server culture, so text in either
            // format is accepted.
            return DateTime.TryParse(strTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtTime) || DateTime.TryParse(strTime, out dtTime);
        }

        /// <summary>
        /// 在用户日历中新增日程（为他人新增时记下管理者），返回编号；不合要求时为 0
        /// </summary>
        public long AddEvent(string strUserId, string strTitle, string strStartTime, string strEndTime, bool isAllDay)
        {
            OfficeCalendarData data = ParseEvent(strTitle, strStartTime, strEndTime, isAllDay);
            // Returns 0 for invalid input or an empty target user.
            if (data == null || string.IsNullOrEmpty(strUserId))
            {
                return 0;
            }
            data.EventType = strModuleName;
            data.UserId = strUserId;
            // Adding to one's own calendar copies the current user's name and department. Adding
            // for someone else looks up their name and records the current user as manager, which
            // GetOwnEvent later uses to allow editing.
            if (strUserId == hostConfig.UserId)
            {
                data.UserName = hostConfig.UserName;
                data.DeptName = hostConfig.DeptName;
            }
            else
            {
                data.UserName = GetUserName(strUserId);
                data.ManagerUserId = hostConfig.UserId;
                data.ManagerUserName = hostConfig.UserName;
                data.ManagerDeptName = hostConfig.DeptName;
            }
            return OfficeCalendarDao.Insert(data);
        }

        public bool UpdateEvent(long lngEventId, string strTitle, string strStartTime, string strEndTime, bool isAllDay)
        {
            OfficeCalendarData data = ParseEvent(strTitle, strStartTime, strEndTime, isAllDay);
            // Input is validated first. GetOwnEvent then requires the caller to own or manage the
            // event, so any other user gets false.
            if (data == null || GetOwnEvent(lngEventId) == null)
            {
                return false;
            }
            data.EventId = lngEventId;
            OfficeCalendarDao.Update(data);
            return true;
        }

        public bool DeleteEvent(long lngEventId)
        {
            // Uses the same ownership rule as UpdateEvent. false means the event was not found or
            // the user may not delete it.
            if (GetOwnEvent(lngEventId) == null)
            {
                return false;
            }
            OfficeCalendarDao.Delete(lngEventId);
            return true;
        }
    }
}
