/*
 * Holds one home-control record as twelve read-write properties, each storing and returning its
 * private field as given. SysHomeControlDao.Fill sets all twelve from a database row, and the same
 * object is handed back to the EBase layer by Insert, Update and BuiltInUpdate, so this property
 * set is what both directions rely on.
 */
namespace Brasator.FlowCore.Data
{
    public class SysHomeControlData
    {
        /// <summary>
        /// Fields start at 0, null and false until set. An object built by Fill never has null
        /// strings, because null columns arrive as empty strings.
        /// </summary>
        private int _ControlId;
        private string _ControlNo;
        private string _ControlName;
        private string _ControlPos;
        private string _ControlPath;
        /// <summary>
        /// Holds markup text as a raw string; this class does no encoding or length check on it.
        /// </summary>
        private string _ControlHtmlCode;
        /// <summary>
        /// Only a string value is kept here; nothing in this class runs or checks it.
        /// </summary>
        private string _CallStoredProcedure;
        private string _ByFuncCode;
        private string _ByUserId;
        /// <summary>
        /// Stored as an int, not a flag, so any integer from the sortable column can appear here.
        /// </summary>
        private int _Sortable;
        private bool _IsDisplay;
        /// <summary>
        /// Filled from the by_user_name column alongside ByUserId; this class does not keep the two
        /// in step.
        /// </summary>
        private string _ByUserName;

        public int ControlId
        {
            get
            {
                return this._ControlId;
            }
            set
            {
                this._ControlId = value;
            }
        }
        public string ControlNo
        {
            get
            {
                return this._ControlNo;
            }
            set
            {
                this._ControlNo = value;
            }
        }
        public string ControlName
        {
            get
            {
                return this._ControlName;
            }
            set
            {
                this._ControlName = value;
            }
        }
        public string ControlPos
        {
            get
            {
                return this._ControlPos;
            }
            set
            {
                this._ControlPos = value;
            }
        }
        public string ControlPath
        {
            get
            {
                return this._ControlPath;
            }
            set
            {
                this._ControlPath = value;
            }
        }
        public string ControlHtmlCode
        {
            get
            {
                return this._ControlHtmlCode;
            }
            set
            {
                this._ControlHtmlCode = value;
            }
        }
        public string CallStoredProcedure
        {
            get
            {
                return this._CallStoredProcedure;
            }
            set
            {
                this._CallStoredProcedure = value;
            }
        }
        public string ByFuncCode
        {
            get
            {
                return this._ByFuncCode;
            }
            set
            {
                this._ByFuncCode = value;
            }
        }
        public string ByUserId
        {
            get
            {
                return this._ByUserId;
            }
            set
            {
                this._ByUserId = value;
            }
        }
        public int Sortable
        {
            get
            {
                return this._Sortable;
            }
            set
            {
                this._Sortable = value;
            }
        }
        public bool IsDisplay
        {
            get
            {
                return this._IsDisplay;
            }
            set
            {
                this._IsDisplay = value;
            }
        }
        public string ByUserName
        {
            get
            {
                return this._ByUserName;
            }
            set
            {
                this._ByUserName = value;
            }
        }
    }
}
