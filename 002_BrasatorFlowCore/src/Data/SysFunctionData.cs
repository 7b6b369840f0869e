/*
 * Holds one function entry as six read-write properties, each storing and returning its private
 * field unchanged, with no validation or behaviour of its own.
 */
namespace Brasator.FlowCore.Data
{
    public class SysFunctionData
    {
        private int _FuncId;
        private string _MenuId;
        private string _FuncName;
        private string _FuncCode;
        private string _FuncUrl;
        /// <summary>
        /// Defaults to false until set; the other fields start at 0 or null.
        /// </summary>
        private bool _NewTarget;

        public int FuncId
        {
            get
            {
                return this._FuncId;
            }
            set
            {
                this._FuncId = value;
            }
        }
        public string MenuId
        {
            get
            {
                return this._MenuId;
            }
            set
            {
                this._MenuId = value;
            }
        }
        public string FuncName
        {
            get
            {
                return this._FuncName;
            }
            set
            {
                this._FuncName = value;
            }
        }
        public string FuncCode
        {
            get
            {
                return this._FuncCode;
            }
            set
            {
                this._FuncCode = value;
            }
        }
        /// <summary>
        /// The URL is kept as an ordinary string, and no format check happens here. MenuId is
        /// likewise a string, unlike the int FuncId.
        /// </summary>
        public string FuncUrl
        {
            get
            {
                return this._FuncUrl;
            }
            set
            {
                this._FuncUrl = value;
            }
        }
        public bool NewTarget
        {
            get
            {
                return this._NewTarget;
            }
            set
            {
                this._NewTarget = value;
            }
        }
    }
}
