/*
 * Holds one contact as a property bag that ContactDao fills from query rows and passes whole to
 * insert and update, where ContactId forms the update filter. Every property reads and writes its
 * backing field without checks. Text fields start from ProtectedStrings.Get with indices 2 through
 * 14, so they hold values before any caller assigns them, while Notes has no initializer and
 * starts null.
 */
using System;
using FlowCore.Core;
namespace Brasator.FlowCore.Office
{
    public class ContactData
    {
        /// <summary>
        /// 0 until assigned; ContactDao.Update appends this value to its filter, so it must hold
        /// the id of the row to change.
        /// </summary>
        private long _contactId = 0;
        private string _contactName = ProtectedStrings.Get(2);
        /// <summary>
        /// Non-nullable, so an unset add time is DateTime.MinValue, whereas Birthday below is
        /// nullable and stays null until assigned.
        /// </summary>
        private DateTime _addTime = DateTime.MinValue;
        /// <summary>
        /// 0 by default; ContactDao.GetAll adds a group condition only when its groupId argument is
        /// positive, so 0 there means no group filter.
        /// </summary>
        private int _groupId = 0;
        /// <summary>
        /// A new contact counts as public until this is cleared; ContactDao reads and deletes
        /// choose their filter from a separate isPublic argument, not from this property.
        /// </summary>
        private bool _isPublic = true;
        private string _attachmentId = ProtectedStrings.Get(3);
        private string _shareTo = ProtectedStrings.Get(4);
        private string _userId = ProtectedStrings.Get(5);
        private string _userName = ProtectedStrings.Get(6);
        /// <summary>
        /// Plain int with 0 as default; nothing here limits the values it may take.
        /// </summary>
        private int _sex = 0;
        private DateTime? _birthday = null;
        private string _deptName = ProtectedStrings.Get(7);
        private string _companyName = ProtectedStrings.Get(8);
        private string _jobTitle = ProtectedStrings.Get(9);
        private string _department = ProtectedStrings.Get(10);
        private string _address = ProtectedStrings.Get(11);
        private string _mobilePhone = ProtectedStrings.Get(12);
        private string _landline = ProtectedStrings.Get(13);
        private string _email = ProtectedStrings.Get(14);
        private string _notes;
        public long ContactId
        {
            get { return _contactId; }
            set { _contactId = value; }
        }

        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        public DateTime AddTime
        {
            get { return _addTime; }
            set { _addTime = value; }
        }

        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public bool IsPublic
        {
            get { return _isPublic; }
            set { _isPublic = value; }
        }

        public string AttachmentId
        {
            get { return _attachmentId; }
            set { _attachmentId = value; }
        }

        public string ShareTo
        {
            get { return _shareTo; }
            set { _shareTo = value; }
        }

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string DeptName
        {
            get { return _deptName; }
            set { _deptName = value; }
        }

        public int Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        public DateTime? Birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        public string JobTitle
        {
            get { return _jobTitle; }
            set { _jobTitle = value; }
        }

        public string Department
        {
            get { return _department; }
            set { _department = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string MobilePhone
        {
            get { return _mobilePhone; }
            set { _mobilePhone = value; }
        }

        public string Landline
        {
            get { return _landline; }
            set { _landline = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }
    }
}
