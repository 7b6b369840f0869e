using System;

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
		public long CommentId
		{
			// Assigned by the database, since CmsCommentDao.Insert leaves it out of the column
			// list.
			get;
			set;
		}

		/// <summary>
		/// 发表编号
		/// </summary>
		public long PostId
		{
			// CmsCommentDao.Delete matches on PostId together with CommentId.
			get;
			set;
		}

		/// <summary>
		/// 评论内容
		/// </summary>
		public string CommentContent
		{
			get;
			set;
		}

		/// <summary>
		/// 评论人编号
		/// </summary>
		public string UserId
		{
			get;
			set;
		}

		/// <summary>
		/// 评论人
		/// </summary>
		public string UserName
		{
			get;
			set;
		}

		/// <summary>
		/// 评论部门
		/// </summary>
		public string DeptName
		{
			get;
			set;
		}
	}
}
