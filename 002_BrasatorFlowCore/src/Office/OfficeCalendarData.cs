using Brasator.Attribute;
using Brasator.Common;
using System;

namespace Brasator.FlowCore.Office
{
    public class OfficeCalendarData
    {
        [NPLog(Name = "日程编号", Sort = 10, ControlsIsShow = false)]
        public long EventId
        {
            get;
            set;
        }

        [NPLog(Name = "事件类型:会议、任务、活动、生日", Sort = 10, ControlsIsShow = false)]
        public string EventType
        {
            get;
            set;
        }

        [NPLog(Name = "事件标题", Sort = 10, ControlsIsShow = false)]
        public string EventTitle
        {
            get;
            set;
        }

        [NPLog(Name = "事件内容", Sort = 10, ControlsIsShow = false)]
        public string EventLocation
        {
            get;
            set;
        }

        [NPLog(Name = "事件说明", Sort = 10, ControlsIsShow = false)]
        public string EventDescription
        {
            get;
            set;
        }

        [NPLog(Name = "创建人编号", Sort = 10, ControlsIsShow = false)]
        public string UserId
        {
            get;
            set;
        }

        [NPLog(Name = "创建人", Sort = 10, ControlsIsShow = false)]
        public string UserName
        {
            get;
            set;
        }

        [NPLog(Name = "创建人部门", Sort = 10, ControlsIsShow = false)]
        public string DeptName
        {
            get;
            set;
        }

        [NPLog(Name = "开始时间", Sort = 10, ControlsIsShow = false)]
        public DateTime? StartTime
        {
            get;
            set;
        }

        [NPLog(Name = "结束时间", Sort = 10, ControlsIsShow = false)]
        public DateTime? EndTime
        {
            get;
            set;
        }

        [NPLog(Name = "是否全天事件，以年月日为准", Sort = 10, ControlsIsShow = false)]
        public bool IsAllDay
        {
            get;
            set;
        }

        [NPLog(Name = "重复规则", Sort = 10, ControlsIsShow = false)]
        public string RecurrenceRule
        {
            get;
            set;
        }

        [NPLog(Name = "附件编号", Sort = 10, ControlsIsShow = false)]
        public string AttachmentId
        {
            get;
            set;
        }

        [NPLog(Name = "发布时间", Sort = 10, ControlsIsShow = false)]
        public DateTime? AddTime
        {
            get;
            set;
        }

        [NPLog(Name = "行政经理编号", Sort = 10, ControlsIsShow = false)]
        public string ManagerUserId
        {
            get;
            set;
        }

        [NPLog(Name = "行政经理", Sort = 10, ControlsIsShow = false)]
        public string ManagerUserName
        {
            get;
            set;
        }

        [NPLog(Name = "行政经理部门", Sort = 10, ControlsIsShow = false)]
        public string ManagerDeptName
        {
            get;
            set;
        }

        [NPLog(Name = "行政经理附件", Sort = 10, ControlsIsShow = false)]
        public string ManagerAttachmentId
        {
            get;
            set;
        }

        [NPLog(Name = "管理经理意见", Sort = 10, ControlsIsShow = false)]
        public string ManagerSubmitDescription
        {
            get;
            set;
        }

        [NPLog(Name = "管理经理提交时间", Sort = 10, ControlsIsShow = false)]
        public DateTime? ManagerSubmitTime
        {
            get;
            set;
        }
    }
}
