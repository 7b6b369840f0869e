/*
 * Holds one work report as plain get/set properties: sender and recipient ids with their names and
 * departments, title, type, content, time, attachment id, a comment with its time, and read,
 * important and delete flags. Ids are strings here. WorkReportDao.Insert parses FromUserId and
 * ToUserId as numbers and fills names and departments from the user table when they are null. It
 * uses the current time when ReportTime is null.
 */
using System;
using System.Reflection.Emit;
namespace Brasator.FlowCore.Office
{
    public class WorkReportData
    {
        long reportId;
        public long ReportId
        {
        get { return reportId; }
        set { reportId = value; }
        }
        string fromUserId;
        public string FromUserId
        {
        get { return fromUserId; }
        set { fromUserId = value; }
        }
        string fromUserName;
        public string FromUserName
        {
        get { return fromUserName; }
        set { fromUserName = value; }
        }
        string fromDeptName;
        public string FromDeptName
        {
        get { return fromDeptName; }
        set { fromDeptName = value; }
        }
        string toUserId;
        public string ToUserId
        {
        get { return toUserId; }
        set { toUserId = value; }
        }
        string toUserName;
        public string ToUserName
        {
        get { return toUserName; }
        set { toUserName = value; }
        }
        string toDeptName;
        public string ToDeptName
        {
        get { return toDeptName; }
        set { toDeptName = value; }
        }
        string reportTitle;
        public string ReportTitle
        {
        get { return reportTitle; }
        set { reportTitle = value; }
        }
        string reportType;
        public string ReportType
        {
        get { return reportType; }
        set { reportType = value; }
        }
        string reportContent;
        public string ReportContent
        {
        get { return reportContent; }
        set { reportContent = value; }
        }
        DateTime? reportTime;
        /// <summary>
        /// A null value makes the insert use the current local time.
        /// </summary>
        public DateTime? ReportTime
        {
        get { return reportTime; }
        set { reportTime = value; }
        }
        string attachmentId;
        /// <summary>
        /// An empty or null value is stored as NULL by the insert.
        /// </summary>
        public string AttachmentId
        {
        get { return attachmentId; }
        set { attachmentId = value; }
        }
        string commentContent;
        public string CommentContent
        {
        get { return commentContent; }
        set { commentContent = value; }
        }
        DateTime? commentTime;
        public DateTime? CommentTime
        {
        get { return commentTime; }
        set { commentTime = value; }
        }
        bool readFlag;
        public bool ReadFlag
        {
        get { return readFlag; }
        set { readFlag = value; }
        }
        bool important;
        public bool Important
        {
        get { return important; }
        set { important = value; }
        }
        int deleteFlag;
        /// <summary>
        /// Bit field as used by WorkReportDao: 1 is set when the recipient deletes, 2 when the
        /// sender deletes, and 3 means both.
        /// </summary>
        public int DeleteFlag
        {
        get { return deleteFlag; }
        set { deleteFlag = value; }
        }
    }
}
