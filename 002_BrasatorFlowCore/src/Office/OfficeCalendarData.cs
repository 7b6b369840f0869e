/*
 * Carries one calendar event between callers as plain settable properties, with no logic of its
 * own. It holds the event details, the user and department it belongs to and its timing. A
 * Manager-prefixed group has its own user, attachment, description and submit time.
 */
using System;

namespace Brasator.FlowCore.Office
{
    public class OfficeCalendarData
    {
        public long EventId
        {
            get;
            set;
        }

        public string EventType
        {
            get;
            set;
        }

        public string EventTitle
        {
            get;
            set;
        }

        public string EventLocation
        {
            get;
            set;
        }

        public string EventDescription
        {
            get;
            set;
        }

        public string UserId
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string DeptName
        {
            get;
            set;
        }

        /// <summary>
        /// StartTime and EndTime are nullable, so an event without times holds null rather than
        /// DateTime.MinValue; nothing here checks that EndTime follows StartTime.
        /// </summary>
        public DateTime? StartTime
        {
            get;
            set;
        }

        public DateTime? EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// A plain bool, so it is false unless set.
        /// </summary>
        public bool IsAllDay
        {
            get;
            set;
        }

        public string RecurrenceRule
        {
            get;
            set;
        }

        public string AttachmentId
        {
            get;
            set;
        }

        public DateTime? AddTime
        {
            get;
            set;
        }

        /// <summary>
        /// The Manager-prefixed properties are kept apart from UserId, UserName and DeptName;
        /// nothing in this class copies one group into the other.
        /// </summary>
        public string ManagerUserId
        {
            get;
            set;
        }

        public string ManagerUserName
        {
            get;
            set;
        }

        public string ManagerDeptName
        {
            get;
            set;
        }

        public string ManagerAttachmentId
        {
            get;
            set;
        }

        public string ManagerSubmitDescription
        {
            get;
            set;
        }

        public DateTime? ManagerSubmitTime
        {
            get;
            set;
        }
    }
}
