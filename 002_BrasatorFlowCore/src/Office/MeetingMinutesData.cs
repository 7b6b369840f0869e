using System;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Plain record for one set of meeting minutes, linked to its meeting through MeetingId.
    /// </summary>
    public class MeetingMinutesData
    {
        private long recordId;
        private long meetingId;
        private string attachmentId;
        private string recordContent;
        /// <summary>
        /// RecordDate is non-nullable and reads as DateTime.MinValue when unset, while
        /// LastSubmitTime stays null until set.
        /// </summary>
        private DateTime recordDate;
        private DateTime? lastSubmitTime;
        private string userId;
        private string userName;
        private string deptName;
        private bool deleteFlag;

        public long RecordId
        {
            get => recordId;
            set => recordId = value;
        }

        public long MeetingId
        {
            get => meetingId;
            set => meetingId = value;
        }

        public string AttachmentId
        {
            get => attachmentId;
            set => attachmentId = value;
        }

        public string RecordContent
        {
            get => recordContent;
            set => recordContent = value;
        }

        public DateTime RecordDate
        {
            get => recordDate;
            set => recordDate = value;
        }

        public DateTime? LastSubmitTime
        {
            get => lastSubmitTime;
            set => lastSubmitTime = value;
        }

        public string UserId
        {
            get => userId;
            set => userId = value;
        }

        public string UserName
        {
            get => userName;
            set => userName = value;
        }

        public string DeptName
        {
            get => deptName;
            set => deptName = value;
        }

        /// <summary>
        /// DeleteFlag is only stored here; this class does not hide flagged records.
        /// </summary>
        public bool DeleteFlag
        {
            get => deleteFlag;
            set => deleteFlag = value;
        }
    }
}
