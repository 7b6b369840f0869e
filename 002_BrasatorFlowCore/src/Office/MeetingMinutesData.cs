/*
 * Holds one minutes record with plain properties, plus alias names (Id, Participant, Content,
 * CreateTime, UpdateTime) over the same fields. Its instance methods load and save through
 * MeetingMinutesDao. Get fills this object from a record id, and Insert2 creates a new record and
 * takes its id. Update saves content, attachment and edit time for an existing id.
 */
using System;

namespace Brasator.FlowCore.Office
{
    public class MeetingMinutesData
    {
        private long recordId;
        private long meetingId;
        private string attachmentId;
        private string recordContent;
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

        public bool DeleteFlag
        {
            get => deleteFlag;
            set => deleteFlag = value;
        }

        /// <summary>
        /// 纪要编号（同 RecordId）
        /// </summary>
        public long Id
        {
            get => recordId;
            set => recordId = value;
        }

        /// <summary>
        /// 纪要作者的用户编号（同 UserId）
        /// </summary>
        public long Participant
        {
            // Parses the text userId, so null or non-numeric text reads as 0. Setting stores the
            // number as a string.
            get => long.TryParse(userId, out long id) ? id : 0;
            set => userId = value.ToString();
        }

        /// <summary>
        /// 纪要内容（同 RecordContent）
        /// </summary>
        public string Content
        {
            get => recordContent;
            set => recordContent = value;
        }

        /// <summary>
        /// 写入时间（同 RecordDate）
        /// </summary>
        public DateTime CreateTime
        {
            get => recordDate;
            set => recordDate = value;
        }

        /// <summary>
        /// 最后修改时间（同 LastSubmitTime，未修改过时为写入时间）
        /// </summary>
        public DateTime UpdateTime
        {
            // Falls back to recordDate while the record has never been edited. Setting writes only
            // lastSubmitTime.
            get => lastSubmitTime ?? recordDate;
            set => lastSubmitTime = value;
        }

        /// <summary>
        /// 纪要编号写入 Cookie 时的密钥（MyCookie.EncryptNumber）
        /// </summary>
        public int Crystal { get; set; }

        /// <summary>
        /// 读取纪要；没有时 Id 为 0
        /// </summary>
        public void Get(long id)
        {
            MeetingMinutesData data = MeetingMinutesDao.GetByRecordId(id);
            // Cleared before the lookup so a missing or deleted record leaves Id at 0. The other
            // fields keep whatever they held before.
            recordId = 0;
            if (data == null)
                return;
            recordId = data.RecordId;
            meetingId = data.MeetingId;
            attachmentId = data.AttachmentId;
            recordContent = data.RecordContent;
            recordDate = data.RecordDate;
            lastSubmitTime = data.LastSubmitTime;
            userId = data.UserId;
            userName = data.UserName;
            deptName = data.DeptName;
            deleteFlag = data.DeleteFlag;
            Crystal = data.Crystal;
        }

        /// <summary>
        /// 写入新纪要（写入时间为现在），Id 为新编号；返回写入的行数
        /// </summary>
        public int Insert2()
        {
            // Forcing 0 makes InsertOrUpdate take its insert path, even when this object was
            // loaded from an existing record. The DAO then writes the new id back into recordId.
            recordId = 0;
            recordDate = DateTime.Now;
            MeetingMinutesDao.InsertOrUpdate(this);
            // A successful insert sets a positive id, which is reported as one written row.
            return recordId > 0 ? 1 : 0;
        }

        /// <summary>
        /// 保存纪要内容（修改时间为现在）；返回修改的行数
        /// </summary>
        public int Update()
        {
            // Without a saved id there is nothing to update, so 0 is returned without a database
            // call.
            if (recordId <= 0)
                return 0;
            // Stamped here so the DAO writes the current time as the edit time instead of an older
            // value.
            lastSubmitTime = DateTime.Now;
            return MeetingMinutesDao.Update(this);
        }
    }
}
