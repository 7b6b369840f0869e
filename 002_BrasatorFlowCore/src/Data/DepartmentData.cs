/*
 * Holds one department record as eight read-write properties, each a direct pass-through to its
 * own private field with no validation, conversion or change tracking. Nothing in the class loads
 * or saves it, so whatever code builds an instance decides how the values are filled and used.
 */
namespace Brasator.FlowCore.Data
{
    public class DepartmentData
    {
        /// <summary>
        /// Until set, the two int fields read as 0 and the six string fields as null, so a fresh
        /// instance cannot be told apart from one deliberately given those values.
        /// </summary>
        private int _DeptId;
        private string _DeptNo;
        private int _ParentDept;
        private string _DeptName;
        private string _Manager;
        private string _Leader;
        private string _TelNo;
        private string _DeptFunc;

        public int DeptId
        {
            get
            {
                return this._DeptId;
            }
            set
            {
                this._DeptId = value;
            }
        }
        public string DeptNo
        {
            get
            {
                return this._DeptNo;
            }
            set
            {
                this._DeptNo = value;
            }
        }
        /// <summary>
        /// Kept as a bare int; nothing here checks it against any DeptId.
        /// </summary>
        public int ParentDept
        {
            get
            {
                return this._ParentDept;
            }
            set
            {
                this._ParentDept = value;
            }
        }
        public string DeptName
        {
            get
            {
                return this._DeptName;
            }
            set
            {
                this._DeptName = value;
            }
        }
        public string Manager
        {
            get
            {
                return this._Manager;
            }
            set
            {
                this._Manager = value;
            }
        }
        public string Leader
        {
            get
            {
                return this._Leader;
            }
            set
            {
                this._Leader = value;
            }
        }
        public string TelNo
        {
            get
            {
                return this._TelNo;
            }
            set
            {
                this._TelNo = value;
            }
        }
        public string DeptFunc
        {
            get
            {
                return this._DeptFunc;
            }
            set
            {
                this._DeptFunc = value;
            }
        }
    }
}
