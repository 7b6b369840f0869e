/*
 * Holds one content post as a plain property bag with no logic, since every property reads and
 * writes its own backing field without checks. Most text fields start from ProtectedStrings.Get
 * with fixed indices 16 through 28, so a new instance carries those values rather than null until
 * a caller overwrites them. The display fields from ShowType on have no initializer, so they start
 * null, or false for HasPicture. Counters start at 0, publishing and commenting start enabled, and
 * PostTime starts at DateTime.MinValue.
 */
using System;
using FlowCore.Core;
namespace Brasator.FlowCore.Office
{
    public class CmsPostData
    {
        /// <summary>
        /// Zero until assigned; nothing in this class generates or checks the id.
        /// </summary>
        private long _postId = 0;
        private string _postType = ProtectedStrings.Get(16);
        private string _postTitle = ProtectedStrings.Get(17);
        private string _postOutline = ProtectedStrings.Get(18);
        private string _postContent = ProtectedStrings.Get(19);
        /// <summary>
        /// Non-nullable, so an unset post time is DateTime.MinValue rather than null; compare
        /// against that value before showing or sorting by it.
        /// </summary>
        private DateTime _postTime = DateTime.MinValue;
        private string _postIp = ProtectedStrings.Get(20);
        private string _attachmentId = ProtectedStrings.Get(21);
        private string _userId = ProtectedStrings.Get(22);
        private string _userName = ProtectedStrings.Get(23);
        private string _deptName = ProtectedStrings.Get(24);
        private string _toId = ProtectedStrings.Get(25);
        private string _toUser = ProtectedStrings.Get(26);
        /// <summary>
        /// Kept as an int, not a bool like the flags below it, so any integer value is accepted; it
        /// starts at 0.
        /// </summary>
        private int _isImportant = 0;
        /// <summary>
        /// A new post counts as published and open to comments unless the caller clears these two
        /// flags.
        /// </summary>
        private bool _isPublished = true;
        private bool _isAllowComment = true;
        /// <summary>
        /// Both counters start at 0 and are plain settable ints; nothing here increments them or
        /// stops negative values.
        /// </summary>
        private int _viewCount = 0;
        private int _commentCount = 0;
        private string _readers = ProtectedStrings.Get(27);
        /// <summary>
        /// Nullable, unlike PostTime, so a post that was never modified keeps null here rather than
        /// a sentinel date.
        /// </summary>
        private DateTime? _lastModifyTime = null;
        private string _lastModifyIp = ProtectedStrings.Get(28);
        /// <summary>
        /// This field and the ones after it have no initializer, so the strings start null and
        /// _hasPicture starts false, unlike the fields above.
        /// </summary>
        private string _showType;
        private string _viewerType;
        private string _homePicture;
        private string _headLine;
        private string _showHome;
        private string _attachName;
        private bool _hasPicture;

        public long PostId
        {
            get { return _postId; }
            set { _postId = value; }
        }

        public string PostType
        {
            get { return _postType; }
            set { _postType = value; }
        }

        public string PostTitle
        {
            get { return _postTitle; }
            set { _postTitle = value; }
        }

        public string PostOutline
        {
            get { return _postOutline; }
            set { _postOutline = value; }
        }

        public string PostContent
        {
            get { return _postContent; }
            set { _postContent = value; }
        }

        public DateTime PostTime
        {
            get { return _postTime; }
            set { _postTime = value; }
        }

        public string PostIp
        {
            get { return _postIp; }
            set { _postIp = value; }
        }

        public string AttachmentId
        {
            get { return _attachmentId; }
            set { _attachmentId = value; }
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

        public string ToId
        {
            get { return _toId; }
            set { _toId = value; }
        }

        public string ToUser
        {
            get { return _toUser; }
            set { _toUser = value; }
        }

        public int IsImportant
        {
            get { return _isImportant; }
            set { _isImportant = value; }
        }

        public bool IsPublished
        {
            get { return _isPublished; }
            set { _isPublished = value; }
        }

        public bool IsAllowComment
        {
            get { return _isAllowComment; }
            set { _isAllowComment = value; }
        }

        public int ViewCount
        {
            get { return _viewCount; }
            set { _viewCount = value; }
        }

        public int CommentCount
        {
            get { return _commentCount; }
            set { _commentCount = value; }
        }

        public string Readers
        {
            get { return _readers; }
            set { _readers = value; }
        }

        public DateTime? LastModifyTime
        {
            get { return _lastModifyTime; }
            set { _lastModifyTime = value; }
        }

        public string LastModifyIp
        {
            get { return _lastModifyIp; }
            set { _lastModifyIp = value; }
        }

        /// <summary>
        /// 显示方式
        /// </summary>
        public string ShowType
        {
            get { return _showType; }
            set { _showType = value; }
        }

        /// <summary>
        /// 查看范围类型
        /// </summary>
        public string ViewerType
        {
            get { return _viewerType; }
            set { _viewerType = value; }
        }

        /// <summary>
        /// 首页图片
        /// </summary>
        public string HomePicture
        {
            get { return _homePicture; }
            set { _homePicture = value; }
        }

        /// <summary>
        /// 头条
        /// </summary>
        public string HeadLine
        {
            get { return _headLine; }
            set { _headLine = value; }
        }

        /// <summary>
        /// 是否在首页显示("1"为显示)
        /// </summary>
        public string ShowHome
        {
            get { return _showHome; }
            set { _showHome = value; }
        }

        /// <summary>
        /// 附件名称
        /// </summary>
        public string AttachName
        {
            get { return _attachName; }
            set { _attachName = value; }
        }

        /// <summary>
        /// 是否有图片(不参与更新)
        /// </summary>
        public bool HasPicture
        {
            get { return _hasPicture; }
            set { _hasPicture = value; }
        }
    }
}
