/*
 * Plain data holders with no behaviour: menus and their functions, linked only by equal MenuId
 * strings, user records, detailed user profiles, and three result classes that pair a payload with
 * a ReturnCode, an ErrorMessage and a TotalMilliseconds value. Nothing here validates, converts or
 * computes anything. Every property simply reads and writes its backing field, so whatever code
 * fills these objects decides what the values mean. Reference-typed members start as null and
 * numeric ones as zero. The one exception is SystemFunctionModel.NewTarget, which starts true.
 */
using System.Collections.Generic;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// Pairs a menu identifier with its display name, and both stay null until set.
    /// </summary>
    public class SystemMenuModel
    {
        private string _menuId;
        private string _menuName;

        public string MenuId
        {
            get { return _menuId; }
            set { _menuId = value; }
        }

        public string MenuName
        {
            get { return _menuName; }
            set { _menuName = value; }
        }
    }

    /// <summary>
    /// Describes one function under a menu. The link to SystemMenuModel exists only through equal
    /// MenuId strings, with no object reference or check between the two.
    /// </summary>
    public class SystemFunctionModel
    {
        private string _menuId;
        private string _funcName;
        private string _funcCode;
        private string _funcUrl;
        /// <summary>
        /// Set to true here, so a function object created without setting NewTarget reports true
        /// rather than the bool default of false. Code that wants false must set it explicitly.
        /// </summary>
        private bool _newTarget = true;

        public string MenuId
        {
            get { return _menuId; }
            set { _menuId = value; }
        }

        public string FuncName
        {
            get { return _funcName; }
            set { _funcName = value; }
        }

        public string FuncCode
        {
            get { return _funcCode; }
            set { _funcCode = value; }
        }

        public string FuncUrl
        {
            get { return _funcUrl; }
            set { _funcUrl = value; }
        }    

        public bool NewTarget
        {
            get { return _newTarget; }
            set { _newTarget = value; }
        }
    }

    /// <summary>
    /// Result wrapper for a list of users, which also carries the lowercase user, message and
    /// result members. Those lowercase members are filled independently of the PascalCase ones, and
    /// nothing keeps the two sets in agreement.
    /// </summary>
    public class SystemUsersResult
    {
        private string _returnCode;
        /// <summary>
        /// Starts as null, not as an empty list, so a result whose ReturnUsers was never assigned
        /// yields null. Code that loops over it must check for null first.
        /// </summary>
        private List<SystemUserModel> _users;
        private string _errorMessage;
        /// <summary>
        /// Held as a string rather than a number, so any arithmetic on elapsed time needs the value
        /// parsed first.
        /// </summary>
        private string _totalMilliseconds;

        public string ReturnCode
        {
            get { return _returnCode; }
            set { _returnCode = value; }
        }

        /// <summary>
        /// Reads and writes the _users field under a different name. The setter stores the caller's
        /// list reference itself, so later changes to that list show through this property.
        /// </summary>
        public List<SystemUserModel> ReturnUsers
        {
            get { return _users; }
            set { _users = value; }
        }

        /// <summary>
        /// 当前用户的信息（列名 → 值）（单点登录接口）
        /// </summary>
        public Dictionary<string, object> user { get; set; }

        /// <summary>
        /// 失败时的信息（单点登录接口）
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 是否成功（单点登录接口）
        /// </summary>
        public bool result { get; set; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public string TotalMilliseconds
        {
            get { return _totalMilliseconds; }
            set { _totalMilliseconds = value; }
        }
    }

    /// <summary>
    /// Compact user record of the kind held in SystemUsersResult.ReturnUsers. DeptId is an int and
    /// reads 0 when unset, while the text members read null.
    /// </summary>
    public class SystemUserModel
    {
        private string _userId;
        private string _userNo;
        private string _userName;
        private int _deptId;
        private string _position;
        /// <summary>
        /// Defaults to false, so a record built without setting Disabled reads as not disabled.
        /// </summary>
        private bool _disabled;

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string UserNo
        {
            get { return _userNo; }
            set { _userNo = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public int DeptId
        {
            get { return _deptId; }
            set { _deptId = value; }
        }

        public string Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }
    }

    /// <summary>
    /// Result wrapper for one user's profile. IsUserExist and ReturnUserInfo are independent
    /// fields, and setting one does not set the other, so IsUserExist can be true while
    /// ReturnUserInfo is still null.
    /// </summary>
    public class UserInfoResult
    {
        private string _returnCode;
        private bool _isUserExist;
        private UserInfoModel _returnUserInfo;
        private string _errorMessage;
        private string _totalMilliseconds;

        public string ReturnCode
        {
            get { return _returnCode; }
            set { _returnCode = value; }
        }

        public bool IsUserExist
        {
            get { return _isUserExist; }
            set { _isUserExist = value; }
        }

        public UserInfoModel ReturnUserInfo
        {
            get { return _returnUserInfo; }
            set { _returnUserInfo = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public string TotalMilliseconds
        {
            get { return _totalMilliseconds; }
            set { _totalMilliseconds = value; }
        }
    }

    /// <summary>
    /// Detailed profile of a single user. It holds identity, department, role, contact, display
    /// preferences and culture, with no logic tying any field to another.
    /// </summary>
    public class UserInfoModel
    {
        private string _userId;
        private string _userName;
        private string _position;
        /// <summary>
        /// Stored on its own and not built from UserName and Position, so changing either of those
        /// leaves this value unchanged.
        /// </summary>
        private string _userNamePosition;
        private int _deptId;
        private string _deptName;
        private string _longDeptName;
        private int _roleId;
        private string _roleName;
        /// <summary>
        /// A separate text field beside the int RoleId and not derived from it. Each must be set on
        /// its own to stay consistent.
        /// </summary>
        private string _roleIdString;
        private string _secureMobile;
        private int _sex;
        /// <summary>
        /// Holds whatever string is assigned. No Base64 encoding, decoding or format check happens
        /// here.
        /// </summary>
        private string _base64PhotoAvatar;
        private string _defaultMenu;
        private int _navbarView;
        private bool _notificationAutoPop;
        private string _bindIp;
        private bool _disabled;
        private string _culture;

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

        public string Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public string UserNamePosition
        {
            get { return _userNamePosition; }
            set { _userNamePosition = value; }
        }

        public int DeptId
        {
            get { return _deptId; }
            set { _deptId = value; }
        }

        public string DeptName
        {
            get { return _deptName; }
            set { _deptName = value; }
        }

        public string LongDeptName
        {
            get { return _longDeptName; }
            set { _longDeptName = value; }
        }

        public int RoleId
        {
            get { return _roleId; }
            set { _roleId = value; }
        }
        
        public string RoleName
        {
            get { return _roleName; }
            set { _roleName = value; }
        }

        public string RoleIdString
        {
            get { return _roleIdString; }
            set { _roleIdString = value; }
        }

        public string SecureMobile
        {
            get { return _secureMobile; }
            set { _secureMobile = value; }
        }

        public int Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        public string Base64PhotoAvatar
        {
            get { return _base64PhotoAvatar; }
            set { _base64PhotoAvatar = value; }
        }

        public string DefaultMenu
        {
            get { return _defaultMenu; }
            set { _defaultMenu = value; }
        }

        public int NavbarView
        {
            get { return _navbarView; }
            set { _navbarView = value; }
        }

        public bool NotificationAutoPop
        {
            get { return _notificationAutoPop; }
            set { _notificationAutoPop = value; }
        }

        public string BindIp
        {
            get { return _bindIp; }
            set { _bindIp = value; }
        }

        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        public string Culture
        {
            get { return _culture; }
            set { _culture = value; }
        }
    }

    /// <summary>
    /// Same shape as UserInfoResult but with a UserManagementScopeModel payload. IsUserExist and
    /// the payload are again set independently, and the payload starts as null.
    /// </summary>
    public class UserManagementScopeResult
    {
        private string _returnCode;
        private bool _isUserExist;
        private UserManagementScopeModel _returnUserManagementScope;
        private string _errorMessage;
        private string _totalMilliseconds;

        public string ReturnCode
        {
            get { return _returnCode; }
            set { _returnCode = value; }
        }

        public bool IsUserExist
        {
            get { return _isUserExist; }
            set { _isUserExist = value; }
        }

        public UserManagementScopeModel ReturnUserManagementScope
        {
            get { return _returnUserManagementScope; }
            set { _returnUserManagementScope = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public string TotalMilliseconds
        {
            get { return _totalMilliseconds; }
            set { _totalMilliseconds = value; }
        }
    }
}
