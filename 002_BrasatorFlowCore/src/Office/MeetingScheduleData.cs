using System;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 会议安排详情数据库映射实体
    /// </summary>
    public class MeetingScheduleData
    {
        /// <summary>
        /// 会议安排编号
        /// </summary>
        public long ScheduleId{get;set;}

        /// <summary>
        /// 会议编号
        /// </summary>
        public long MeetingId{get;set;}

        /// <summary>
        /// 会议议题
        /// </summary>
        public string MeetingAgenda{get;set;}

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime StartDate{get;set;}

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartTime{get;set;}

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndTime{get;set;}
    }
}
