/*
 * Reads, writes, lists and deletes meetings in org_meeting, and stores their uploaded files as
 * attachments. All SQL goes through the Query, Scalar and Execute wrappers, with parameters built
 * by Param, DateParam and TimeParam. Insert and Update share one column list from Params. Get
 * loads one row into MeetingData and records whether the current user is a party, which CanView
 * then checks. SetContent fills a MeetingData from form text before it is saved, and
 * SaveAttachments moves a user's temporary upload folder into the meeting's attachment folder and
 * returns the id to keep in AttachmentId. The list queries share Columns, IsParty and OrderBy.
 */
using System.Globalization;
using ExpressOA.Common;
using FlowCore;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Data.SqlClient;
using SqlParameter = Microsoft.Data.SqlClient.SqlParameter;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 会议（表 org_meeting，日程在 org_meeting_schedule）：ToId 为主持人编号列表，Attendee 为参会人编号列表，
    /// UserId 为建会议者（org_user.id）；会议的附件记入附件表 org_attachment（AttachmentId）
    /// </summary>
    public class MeetingService
    {
        /// <summary>
        /// 会议列表的列：会议各列，加会议室名称
        /// </summary>
        private const string Columns = "SELECT m.meeting_id, m.title, m.room_id, r.room_name, m.to_id, m.attendee, m.guest, m.user_id, m.user_name, m.dept_name," +
            " to_char(m.start_date, 'YYYY-MM-DD') AS start_date, to_char(m.start_time, 'HH24:MI') AS start_time, to_char(m.end_time, 'HH24:MI') AS end_time, m.is_published, m.is_multi_day, m.attachment_id, m.create_time" +
            " FROM org_meeting m LEFT JOIN org_meeting_room r ON r.room_id = m.room_id";

        /// <summary>
        /// 用户 @user_id 是会议的参会人、主持人或建会议者
        /// </summary>
        private const string IsParty = " (m.user_id = @user_id" +
            " OR ',' || regexp_replace(coalesce(m.attendee, ''), '\\s*[,;|]\\s*', ',', 'g') || ',' LIKE '%,' || @user_id || ',%'" +
            " OR ',' || regexp_replace(coalesce(m.to_id, ''), '\\s*[,;|]\\s*', ',', 'g') || ',' LIKE '%,' || @user_id || ',%')";

        /// <summary>
        /// Newest start date comes first and undated meetings come last; meeting_id breaks ties so
        /// the row order is fixed, and LIMIT/OFFSET pages over unchanged data neither repeat nor
        /// skip rows.
        /// </summary>
        private const string OrderBy = " ORDER BY m.start_date DESC NULLS LAST, m.start_time DESC NULLS LAST, m.meeting_id DESC";

        /// <summary>
        /// Runs a SELECT on DbConfig.ConnectionString and returns only the first result table;
        /// Scalar and Execute below use the same connection string for a single value and for
        /// statements that return no rows.
        /// </summary>
        internal static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static object Scalar(string sql, params SqlParameter[] parameters)
        {
            return Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            Brasator.FlowCore.Data.SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        private static SqlParameter Param(string name, object value)
        {
            // 时间不带时区（timestamp）
            if (value is DateTime)
                return new SqlParameter(name, SqlDbType.DateTime2) { Value = value };
            // Null becomes DBNull.Value, so an unset value is sent as SQL NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 时刻参数（time）；没有时为 NULL
        /// </summary>
        private static SqlParameter TimeParam(string name, DateTime? value)
        {
            // Only the time of day is sent and the date part is dropped, so a StartTime of the
            // meeting day plus 14:30 is stored as 14:30.
            return new SqlParameter(name, SqlDbType.Time) { Value = value.HasValue ? value.Value.TimeOfDay : DBNull.Value };
        }

        private static SqlParameter DateParam(string name, DateTime value)
        {
            // DateTime.MinValue marks an unset date and becomes NULL; any other value has its time
            // part cut off.
            return new SqlParameter(name, SqlDbType.Date) { Value = value == DateTime.MinValue ? DBNull.Value : value.Date };
        }

        /// <summary>
        /// 当前登录用户（org_user.id）
        /// </summary>
        private static string CurrentUserId
        {
            get
            {
                // Not cached: each access calls MyAuth.GetSignature again.
                return MyAuth.GetSignature("UserId");
            }
        }

        /// <summary>
        /// 读取会议；没有时 Id 为 0。Participant 为当前用户（是其参会人、主持人或建会议者时），否则为 0
        /// </summary>
        public MeetingData Get(long id)
        {
            MeetingData data = new MeetingData();
            // Uses SELECT * so that columns missing from Columns, such as end_date, home_picture,
            // meeting_content, create_ip and delete_flag, are also read.
            DataTable dtb = Query("SELECT * FROM org_meeting WHERE meeting_id = @meeting_id", Param("@meeting_id", id));
            // With no row, the MeetingData is returned with its default values instead of
            // throwing.
            if (dtb.Rows.Count == 0)
                return data;
            DataRow row = dtb.Rows[0];
            DateTime startDate = row["start_date"] is DBNull ? DateTime.MinValue : MeetingScheduleDao.ToDate(row["start_date"]);
            // A NULL end_date falls back to the start date, so a single-day meeting reads back
            // with EndDate equal to StartDate; a NULL start_date leaves DateTime.MinValue.
            DateTime endDate = row["end_date"] is DBNull ? startDate : MeetingScheduleDao.ToDate(row["end_date"]);
            data.MeetingId = Convert.ToInt64(row["meeting_id"]);
            data.RoomId = Convert.ToInt32(row["room_id"]);
            data.Title = Convert.ToString(row["title"]);
            data.IsPublished = Convert.ToBoolean(row["is_published"]);
            data.IsImportant = Convert.ToInt32(row["is_important"]);
            data.IsMultiDay = Convert.ToBoolean(row["is_multi_day"]);
            data.ToId = row["to_id"] as string ?? "";
            data.Attendee = row["attendee"] as string ?? "";
            data.Guest = row["guest"] as string ?? "";
            data.StartDate = startDate;
            data.EndDate = endDate;
            // Times are stored without a date, so each is joined to its own day: start_time 09:00
            // on start day D gives D 09:00, and end_time is joined to the end date rather than the
            // start date.
            data.StartTime = startDate.Date + MeetingScheduleDao.ToTime(row["start_time"]);
            data.EndTime = endDate.Date + MeetingScheduleDao.ToTime(row["end_time"]);
            data.AttachmentId = row["attachment_id"] as string ?? "";
            data.HomePicture = row["home_picture"] as string ?? "";
            data.MeetingContent = row["meeting_content"] as string ?? "";
            data.UserId = Convert.ToString(row["user_id"]);
            data.UserName = row["user_name"] as string ?? "";
            data.DeptName = row["dept_name"] as string ?? "";
            data.CreateTime = Convert.ToDateTime(row["create_time"]);
            data.CreateIp = row["create_ip"] as string ?? "";
            data.DeleteFlag = Convert.ToBoolean(row["delete_flag"]);
            string userId = CurrentUserId;
            // MeetingMinutesDao.IsEditable decides party status; when it holds, Participant holds
            // the current user's id parsed as a number, otherwise 0, and CanView reads this value.
            data.Participant = MeetingMinutesDao.IsEditable(data.MeetingId, userId) ? long.Parse(userId) : 0;
            return data;
        }

        /// <summary>
        /// 填入会议的标题、内容、日期与时间（多日会议当天结束于 23:59）；标题为空或日期、时间不能识别时为 false
        /// </summary>
        public static bool SetContent(MeetingData data, string title, string content, string startDate, string startTime, string endTime, bool isMultiDay)
        {
            // The date is parsed with the invariant culture, so the accepted format does not
            // depend on the server's locale.
            if (string.IsNullOrWhiteSpace(title) || !DateTime.TryParse(startDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                return false;
            // A missing start time means 00:00 and a missing end time means 23:59.
            TimeSpan start = TimeSpan.Zero, end = new TimeSpan(23, 59, 0);
            if (!string.IsNullOrWhiteSpace(startTime) && !TimeSpan.TryParse(startTime, CultureInfo.InvariantCulture, out start))
                return false;
            // For a multi-day meeting endTime is never read, so the end stays 23:59.
            if (!isMultiDay && !string.IsNullOrWhiteSpace(endTime) && !TimeSpan.TryParse(endTime, CultureInfo.InvariantCulture, out end))
                return false;
            // Rejects an end before the start, for example start 15:00 with end 14:00; equal times
            // pass.
            if (end < start)
                return false;
            data.Title = title.Trim();
            data.MeetingContent = content ?? "";
            data.IsMultiDay = isMultiDay;
            data.StartDate = date.Date;
            // EndDate is set to the start day even for a multi-day meeting; this method never sets
            // a later end date.
            data.EndDate = date.Date;
            // Example: startTime "09:30" with isMultiDay true gives StartTime of that day at 09:30
            // and EndTime of that day at 23:59.
            data.StartTime = date.Date + start;
            data.EndTime = date.Date + end;
            return true;
        }

        /// <summary>
        /// 当前用户可以查看会议：会议已发布，或其是会议的参会人、主持人或建会议者
        /// </summary>
        public bool CanView(MeetingData data)
        {
            // Participant is set by Get in the shown code, so pass a MeetingData loaded through
            // Get.
            return data.Id > 0 && !data.State && (data.IsPublished || data.Participant > 0);
        }

        /// <summary>
        /// 新建会议，返回会议编号
        /// </summary>
        public long Insert(MeetingData data)
        {
            // RETURNING meeting_id makes the INSERT yield the new key, which Scalar reads and
            // which is written back into data.MeetingId. The creator columns are written only
            // here, and a CreateTime left at DateTime.MinValue is replaced by the current time.
            data.MeetingId = Convert.ToInt64(Scalar("INSERT INTO org_meeting (room_id, title, is_published, is_important, is_multi_day, to_id, to_name, attendee, attendee_name, guest," +
                " start_date, end_date, start_time, end_time, attachment_id, home_picture, meeting_content, user_id, user_name, dept_name, create_time, create_ip)" +
                " VALUES (@room_id, @title, @is_published, @is_important, @is_multi_day, @to_id, @to_name, @attendee, @attendee_name, @guest," +
                " @start_date, @end_date, @start_time, @end_time, @attachment_id, @home_picture, @meeting_content, @user_id, @user_name, @dept_name, @create_time, @create_ip) RETURNING meeting_id",
                Params(data).Concat(new[] { Param("@user_id", data.UserId), Param("@user_name", data.UserName), Param("@dept_name", data.DeptName),
                    Param("@create_time", data.CreateTime == DateTime.MinValue ? DateTime.Now : data.CreateTime), Param("@create_ip", data.CreateIp) }).ToArray()));
            return data.MeetingId;
        }

        /// <summary>
        /// 保存会议的内容、时间、会议室与人员
        /// </summary>
        public void Update(MeetingData data)
        {
            // The creator columns and create_time are not in the SET list, so they keep their
            // inserted values; active_date takes the database clock on each save.
            Execute("UPDATE org_meeting SET room_id = @room_id, title = @title, is_published = @is_published, is_important = @is_important, is_multi_day = @is_multi_day," +
                " to_id = @to_id, to_name = @to_name, attendee = @attendee, attendee_name = @attendee_name, guest = @guest, start_date = @start_date, end_date = @end_date," +
                " start_time = @start_time, end_time = @end_time, attachment_id = @attachment_id, home_picture = @home_picture, meeting_content = @meeting_content," +
                " active_date = now() WHERE meeting_id = @meeting_id", Params(data).Append(Param("@meeting_id", data.MeetingId)).ToArray());
        }

        /// <summary>
        /// to_name and attendee_name are recomputed from ToId and Attendee through
        /// SystemUser.GetTruename on every save, so they follow the id lists. An unset EndDate
        /// falls back to StartDate, and an unset StartDate is stored as NULL.
        /// </summary>
        private static SqlParameter[] Params(MeetingData data)
        {
            return new[]
            {
                Param("@room_id", data.RoomId), Param("@title", data.Title), Param("@is_published", data.IsPublished), Param("@is_important", data.IsImportant),
                Param("@is_multi_day", data.IsMultiDay), Param("@to_id", data.ToId), Param("@to_name", SystemUser.GetTruename(data.ToId)), Param("@attendee", data.Attendee),
                Param("@attendee_name", SystemUser.GetTruename(data.Attendee)), Param("@guest", data.Guest), DateParam("@start_date", data.StartDate),
                DateParam("@end_date", data.EndDate == DateTime.MinValue ? data.StartDate : data.EndDate), TimeParam("@start_time", data.StartTime), TimeParam("@end_time", data.EndTime),
                Param("@attachment_id", data.AttachmentId), Param("@home_picture", data.HomePicture), Param("@meeting_content", data.MeetingContent)
            };
        }

        /// <summary>
        /// 删除会议及其日程、纪要（连同纪要的文件目录）与附件；没有该会议时为 false
        /// </summary>
        public bool Delete(long id)
        {
            // Loads the meeting through Get to confirm it exists and to read its AttachmentId
            // before the row is removed.
            MeetingData data = Get(id);
            if (data.Id <= 0)
                return false;
            // For each minutes record, removes attachment_repair/clientimg/<record id> and
            // attachment_repair/file/<record id> with all their contents; folders that do not
            // exist are skipped.
            foreach (MeetingMinutesData record in MeetingMinutesDao.GetAll(id))
            {
                foreach (string folder in new[] { "clientimg", "file" })
                {
                    string path = Path.Combine(SystemConfig.AttachmentPath, "attachment_repair", folder, record.Id.ToString(CultureInfo.InvariantCulture));
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }
            }
            // Attachment files are cleared before the meeting row is deleted, while AttachmentId
            // is still known.
            if (!string.IsNullOrEmpty(data.AttachmentId))
                OfficeStorage.ClearupByAttachmendId(data.AttachmentId);
            // This statement deletes only the org_meeting row.
            Execute("DELETE FROM org_meeting WHERE meeting_id = @meeting_id", Param("@meeting_id", id));
            return true;
        }

        /// <summary>
        /// 把临时上传目录（临时编号 tempGuid，须为 userId 所上传）的文件存为附件，返回附件编号；没有文件时为 attachmentId
        /// </summary>
        public string SaveAttachments(string tempGuid, string attachmentId, ExpressOA.Base.HostConfig hostConfig)
        {
            string tempPath = OfficeStorage.GetTempPath(tempGuid);
            // Returns attachmentId unchanged if the temp id fails validation, is not registered to
            // this user in OfficeTempId, or its folder is missing or empty; nothing is moved in
            // any of these cases.
            if (!OfficeStorage.ValidateTempId(tempGuid) || !OfficeTempId.Contains(hostConfig.UserId, tempGuid) || !Directory.Exists(tempPath) || Directory.GetFiles(tempPath).Length == 0)
                return attachmentId;
            // With no attachment yet, GenerateUniquePath returns a folder and a new attachmentId;
            // otherwise the saved folder of the existing id is created if needed and reused.
            string path = string.IsNullOrEmpty(attachmentId) ? OfficeStorage.GenerateUniquePath(out attachmentId) : Directory.CreateDirectory(OfficeStorage.GetSavedPath(attachmentId)).FullName;
            // Names already recorded for this attachment are read before the move, so only new
            // names get rows: with a.pdf recorded and a.pdf and b.png in the folder after the
            // move, only b.png is inserted.
            HashSet<string> names = OfficeFilesDao.SelectByAttachmentId(attachmentId).Rows.Cast<DataRow>().Select(row => Convert.ToString(row["name"])).ToHashSet();
            OfficeStorage.MoveFolder(tempPath, path);
            foreach (string file in Directory.GetFiles(path).Where(file => !names.Contains(Path.GetFileName(file))))
            {
                // The content type comes from the file extension (.png gives image/png), with
                // application/octet-stream for unknown extensions; the size is read from the moved
                // file.
                OfficeFilesDao.Insert(new OfficeFilesData
                {
                    AttachmentId = attachmentId, AttachType = "meeting", Name = Path.GetFileName(file), UserId = hostConfig.UserId, UserName = hostConfig.UserName,
                    DeptName = hostConfig.DeptName, AddTime = DateTime.Now, AddIp = hostConfig.IpAddress, ContentLength = new FileInfo(file).Length,
                    ContentType = new FileExtensionContentTypeProvider().TryGetContentType(file, out string contentType) ? contentType : "application/octet-stream"
                });
            }
            // Once the files are recorded, the temp id's records are cleared and its registration
            // for this user is removed, so a second call with the same tempGuid returns at the
            // first check.
            OfficeFilesDao.Clearup(tempGuid);
            OfficeTempId.Remove(hostConfig.UserId, tempGuid);
            return attachmentId;
        }

        /// <summary>
        /// 用户的会议（其为参会人、主持人或建会议者；别人未发布的会议除外）；meetingId 大于 0 时只查该会议
        /// </summary>
        public DataTable GetMyMeetings(string userId, long meetingId)
        {
            // IsParty turns ',', ';' and '|' with any spaces around them into commas and wraps the
            // list in commas before LIKE: attendee "12; 7|30" becomes ",12,7,30," and matches user
            // 7 through ",7," but not user 1 or user 2. The last condition drops other people's
            // unpublished meetings.
            string sql = Columns + " WHERE m.delete_flag = false AND" + IsParty + " AND (m.is_published OR m.user_id = @user_id)";
            // A meetingId of 0 or less lists all of the user's meetings; a positive id adds a
            // filter and returns at most that one row.
            return meetingId > 0 ? Query(sql + " AND m.meeting_id = @meeting_id" + OrderBy, Param("@user_id", userId), Param("@meeting_id", meetingId))
                : Query(sql + OrderBy, Param("@user_id", userId));
        }

        /// <summary>
        /// 一个会议（列同会议列表）
        /// </summary>
        public DataTable GetMeeting(long meetingId)
        {
            // Unlike the list queries, there is no delete_flag or party filter here.
            return Query(Columns + " WHERE m.meeting_id = @meeting_id", Param("@meeting_id", meetingId));
        }

        /// <summary>
        /// 表的各行（列名与值），作 JSON 回应；没有表时为空列表
        /// </summary>
        public static List<Dictionary<string, object>> ToList(DataTable dtb)
        {
            // DBNull becomes null, so the rows serialize with JSON nulls; each row maps column
            // name to value.
            return dtb == null ? new List<Dictionary<string, object>>() : dtb.Rows.Cast<DataRow>()
                .Select(row => dtb.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column] is DBNull ? null : row[column])).ToList();
        }

        /// <summary>
        /// 已发布的会议数
        /// </summary>
        public long CountPublished()
        {
            // Counts the same rows that GetPublished pages through, for working out the page
            // count.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_meeting m WHERE m.delete_flag = false AND m.is_published"));
        }

        /// <summary>
        /// 已发布的会议，第 page 页（从 1 起）
        /// </summary>
        public DataTable GetPublished(int pageSize, long page)
        {
            // offset = max(page - 1, 0) * pageSize: page 3 with pageSize 20 skips 40 rows, and a
            // page of 0 or below is treated as page 1.
            return Query(Columns + " WHERE m.delete_flag = false AND m.is_published" + OrderBy + " LIMIT @size OFFSET @offset",
                Param("@size", pageSize), Param("@offset", Math.Max(page - 1, 0) * pageSize));
        }

        /// <summary>
        /// 全部会议数（管理）
        /// </summary>
        public long CountAll()
        {
            // Same filter as GetAll, so unpublished meetings are counted too.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_meeting m WHERE m.delete_flag = false"));
        }

        /// <summary>
        /// 全部会议（管理），第 page 页（从 1 起）
        /// </summary>
        public DataTable GetAll(int pageSize, long page)
        {
            // Same paging as GetPublished, but unpublished meetings are included.
            return Query(Columns + " WHERE m.delete_flag = false" + OrderBy + " LIMIT @size OFFSET @offset",
                Param("@size", pageSize), Param("@offset", Math.Max(page - 1, 0) * pageSize));
        }
    }
}
