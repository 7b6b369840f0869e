using System;

namespace Brasator.FlowCore.Office
{
	/// <summary>
	/// 新闻公告数据库映射实体
	/// </summary>
	public class NewsData
	{			
		/// <summary>
		/// 新闻公告编号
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
		/// 发送部门
		/// </summary>
		public String ToId{get;set;}
			
		/// <summary>
		/// 指定收件人
		/// </summary>
		public String ToUser{get;set;}
			
		/// <summary>
		/// 标题
		/// </summary>
		public String Subject{get;set;}
			
		/// <summary>
		/// 新闻内容
		/// </summary>
		public String NewsContent{get;set;}
			
		/// <summary>
		/// 发送时间
		/// </summary>
		public DateTime SendTime{get;set;}
			
		/// <summary>
		/// 文档编码
		/// </summary>
		public String AttachmentId{get;set;}
			
		/// <summary>
		/// 浏览量
		/// </summary>
		public Int32 ViewCount{get;set;}
			
		/// <summary>
		/// 评论数
		/// </summary>
		public Int32 CommentCount{get;set;}
			
		/// <summary>
		/// 已阅读人
		/// </summary>
		public String Readers{get;set;}
    }
}
