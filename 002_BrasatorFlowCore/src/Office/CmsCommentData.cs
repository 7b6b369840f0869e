using System;
using Brasator.Attribute;
using Brasator.Common;

namespace Brasator.FlowCore.Office
{
	/// <summary>
	/// CmsComment 数据实体
	/// </summary>
	///[表名]CmsComment
	public class CmsCommentData
	{
		/// <summary>
		/// 评论时间
		/// </summary>
		public DateTime CommentTime;

		/// <summary>
		/// 评论编号
		/// </summary>
		[NPLog(Name = "评论编号", Sort = 1, ControlsIsShow = false)]
		public long CommentId
		{
			get;
			set;
		}

		/// <summary>
		/// 发表编号
		/// </summary>
		[NPLog(Name = "发表编号", Sort = 2, ControlsIsShow = false)]
		public long PostId
		{
			get;
			set;
		}

		/// <summary>
		/// 评论内容
		/// </summary>
		[NPLog(Name = "评论内容", Sort = 3, ControlsIsShow = false)]
		public string CommentContent
		{
			get;
			set;
		}

		/// <summary>
		/// 评论人编号
		/// </summary>
		[NPLog(Name = "评论人编号", Sort = 5, ControlsIsShow = false)]
		public string UserId
		{
			get;
			set;
		}

		/// <summary>
		/// 评论人
		/// </summary>
		[NPLog(Name = "评论人", Sort = 6, ControlsIsShow = false)]
		public string UserName
		{
			get;
			set;
		}

		/// <summary>
		/// 评论部门
		/// </summary>
		[NPLog(Name = "评论部门", Sort = 7, ControlsIsShow = false)]
		public string DeptName
		{
			get;
			set;
		}
	}
}
