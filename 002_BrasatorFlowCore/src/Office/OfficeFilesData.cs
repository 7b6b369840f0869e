using System;

namespace Brasator.FlowCore.Office
{
	/// <summary>
	/// 公文附件数据库映射实体
	/// </summary>
	public class OfficeFilesData
	{			
		/// <summary>
		/// 附件编号
		/// </summary>
		public Int64 AttachId{get;set;}
			
		/// <summary>
		/// 附件类型（nested - 套表附件，single - 单附件，flow - 流程附件, news - 新闻附件, public - 公共附件，file - 归档文件，signrecordfile - 签章生成的文件，team - 团队相关，xworks - 在线编辑XWORKS文件，screenshot - 截屏文件，richtext - 富文本编辑器上传图片，knowledge- 知识词条， 使用时也可以考虑增加添加日期年月作为下级子目录）
		/// </summary>
		public String? AttachType{get;set;}
			
		/// <summary>
		/// 文档编码
		/// </summary>
		public String? AttachmentId{get;set;}
			
		/// <summary>
		/// 文件名
		/// </summary>
		public String? Name{get;set;}
			
		/// <summary>
		/// UUID
		/// </summary>
		public String? UserId{get;set;}
			
		/// <summary>
		/// 用户
		/// </summary>
		public String? UserName{get;set;}
			
		/// <summary>
		/// 部门
		/// </summary>
		public String? DeptName{get;set;}
			
		/// <summary>
		/// 附件添加时间
		/// </summary>
		public DateTime AddTime{get;set;}
			
		/// <summary>
		/// 附件添加IP
		/// </summary>
		public String? AddIp{get;set;}
			
		/// <summary>
		/// 附件MIME类型
		/// </summary>
		public String? ContentType{get;set;}
			
		/// <summary>
		/// 附件内容大小
		/// </summary>
		public Int64 ContentLength{get;set;}
			
		/// <summary>
		/// 删除标志(查询时需考虑0,NULL-未删除，1-删除)
		/// </summary>
		public Boolean DeleteFlag{get;set;}
	}
}
