using System;

namespace Brasator.FlowCore.Office
{
	/// <summary>
	/// 新闻评论数据库映射实体
	/// </summary>
	public class NewsCommentData
	{			
		/// <summary>
		/// 评论编号
		/// </summary>
		public Int64 CommentId{get;set;}
			
		/// <summary>
		/// 新闻编号
		/// </summary>
		public Int64 NewsId{get;set;}
			
		/// <summary>
		/// UUID
		/// </summary>
		public String UserId{get;set;}
			
		/// <summary>
		/// 用户
		/// </summary>
		public String UserName{get;set;}
			
		/// <summary>
		/// 部门
		/// </summary>
		public String DeptName{get;set;}
			
		/// <summary>
		/// 评论内容
		/// </summary>
		public String CommentContent{get;set;}
			
		/// <summary>
		/// 回复时间
		/// </summary>
		public DateTime ReplyTime{get;set;}
    }
}
