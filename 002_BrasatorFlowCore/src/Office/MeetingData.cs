/*
 * Holds one meeting row as a mutable object whose public properties read and write private fields.
 * A second set of names (Id, State, Dname, ResponsiblePerson) maps onto the same fields, so a
 * write through either name changes both. Participant is the only property with its own storage,
 * and it stays 0 until a reader sets it. The static GetSchedule method fetches the meeting's
 * schedule rows through MeetingScheduleDao.GetAll and joins them into one display string, one line
 * per row.
 */
using System;

namespace Brasator.FlowCore.Office
{
    public class MeetingData
    {
        private long meetingId;
        private int roomId;
        private string title;
        private bool isPublished;
        private int isImportant;
        private bool isMultiDay;
        private string toId;
        private string attendee;
        private string guest;
        private DateTime startDate;
        private DateTime endDate;
        private DateTime? startTime;
        private DateTime? endTime;
        private string attachmentId;
        private string homePicture;
        private string meetingContent;
        private string userId;
        private string userName;
        private string deptName;
        private DateTime? createTime;
        private string createIp;
        private bool deleteFlag;

        public long MeetingId
        {
            get =>  meetingId;
            set =>  meetingId = value;
        }

        public int RoomId
        {
            get =>  roomId;
            set =>  roomId = value;
        }

        public string Title
        {
            get =>  title;
            set =>  title = value;
        }

        public bool IsPublished
        {
            get =>  isPublished;
            set =>  isPublished = value;
        }

        public int IsImportant
        {
            get =>  isImportant;
            set =>  isImportant = value;
        }

        public bool IsMultiDay
        {
            get =>  isMultiDay;
            set =>  isMultiDay = value;
        }

        public string ToId
        {
            get =>  toId;
            set =>  toId = value;
        }

        public string Attendee
        {
            get =>  attendee;
            set =>  attendee = value;
        }

        public string Guest
        {
            get =>  guest;
            set =>  guest = value;
        }

        public DateTime StartDate
        {
            get =>  startDate;
            set =>  startDate = value;
        }

        public DateTime EndDate
        {
            get =>  endDate;
            set =>  endDate = value;
        }

        public DateTime? StartTime
        {
            get =>  startTime;
            set =>  startTime = value;
        }

        public DateTime? EndTime
        {
            get =>  endTime;
            set =>  endTime = value;
        }

        public string AttachmentId
        {
            get =>  attachmentId;
            set =>  attachmentId = value;
        }

        public string HomePicture
        {
            get =>  homePicture;
            set =>  homePicture = value;
        }

        public string MeetingContent
        {
            get =>  meetingContent;
            set =>  meetingContent = value;
        }

        public string UserId
        {
            get =>  userId;
            set =>  userId = value;
        }

        public string UserName
        {
            get =>  userName;
            set =>  userName = value;
        }

        public string DeptName
        {
            get =>  deptName;
            set =>  deptName = value;
        }

        /// <summary>
        /// The backing field is nullable, but this property is not. A null create time reads as
        /// DateTime.MinValue, so callers see that value rather than null when the row had no create
        /// time, while the setter always stores a real value.
        /// </summary>
        public DateTime CreateTime
        {
            get =>  createTime ?? DateTime.MinValue;
            set =>  createTime = value;
        }

        public string CreateIp
        {
            get =>  createIp;
            set =>  createIp = value;
        }

        public bool DeleteFlag
        {
            get =>  deleteFlag;
            set =>  deleteFlag = value;
        }

        /// <summary>
        /// 会议编号（同 MeetingId）
        /// </summary>
        public long Id
        {
            // Reads and writes the same meetingId field as MeetingId, so the two names always
            // agree.
            get => meetingId;
            set => meetingId = value;
        }

        /// <summary>
        /// 会议已删除（同 DeleteFlag）
        /// </summary>
        public bool State
        {
            // Backed by deleteFlag, so State being true means the meeting is flagged deleted, not
            // that it is active.
            get => deleteFlag;
            set => deleteFlag = value;
        }

        /// <summary>
        /// 建会议者的部门名称（同 DeptName）
        /// </summary>
        public string Dname
        {
            get => deptName;
            set => deptName = value;
        }

        /// <summary>
        /// 参会人：读取会议的用户是其参会人或主持人时为该用户编号，否则为 0（由读取者填入）
        /// </summary>
        public long Participant { get; set; }

        /// <summary>
        /// 负责人：建会议者的用户编号（同 UserId）
        /// </summary>
        public long ResponsiblePerson
        {
            // userId is kept as text, and this getter yields 0 when it is null, empty or not a
            // whole number. For example, "1042" gives 1042 and "abc" gives 0. Setting stores the
            // number back as its decimal string.
            get => long.TryParse(userId, out long id) ? id : 0;
            set => userId = value.ToString();
        }

        /// <summary>
        /// 会议日程：每天一行“日期 开始->结束”，以 &lt;br/&gt; 分隔
        /// </summary>
        public static string GetSchedule(long meetingId)
        {
            // Starts empty, so a meeting without schedule rows yields an empty string.
            string scheduleTimes = "";
            // GetAll returns rows sorted by date and then start time, so the lines come out in
            // that order.
            foreach (MeetingScheduleData data in MeetingScheduleDao.GetAll(meetingId))
            {
                // Each row adds its date as yyyy-MM-dd, a space, HH:mm->HH:mm and <br/>, so a row
                // from 09:00 to 10:30 adds " 09:00->10:30<br/>" after its date. A null StartTime
                // or EndTime contributes nothing, leaving only the arrow on that side.
                scheduleTimes += data.StartDate.ToString("yyyy-MM-dd") + " " + data.StartTime?.ToString("HH:mm") + "->" + data.EndTime?.ToString("HH:mm") + "<br/>";
            }
            return scheduleTimes;
        }
    }
}
