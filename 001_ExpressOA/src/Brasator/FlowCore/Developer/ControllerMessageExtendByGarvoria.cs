using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http; 

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建新工作报告接口所呈报的参数内容
    /// </summary>
    public class OfficeWorkReportModel
            { 
            /// <summary>
            /// 工作报告创建人ID
            /// </summary>
            public string UserId { get; set; }

            /// <summary>
            /// 工作报告接收人ID列表
            /// </summary>
            public string ToUserId { get; set; }

            /// <summary>
            /// 工作报告标题
            /// </summary>
            public string ReportTitle { get; set; }

            /// <summary>
            /// 工作报告类型（日报，周报，月报，年报）
            /// </summary>
            public string ReportType { get; set; }

            /// <summary>
            /// 工作报告主体内容
            /// 用文本编辑富文本输入框编辑的，允许包含html语句
            /// </summary>
            public string ReportContent { get; set; }

            /// <summary>
            /// 是否重要工作报告
            /// </summary>
            public bool Important { get; set; } = true;

            /// <summary>
            /// 需要附到工作报告上的附件Url路径列表
            /// 一般是由提交CreatePdfWithCoverAsync接口创建的文件
            /// 可作为工作报告附件的单个pdf文件的下载地址
            /// </summary>
            public List<string> AttachmentDownloadURLs { get; set; }
    }

    /// <summary>
    /// 创建新工作报告接口返回的结果体
    /// </summary>
    public class OfficeWorkReportCreateResult
    {
        /// <summary>
        /// 返回代码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// Brasator工作报告Attachment ID
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        /// 需要下载附件时的错误报告
        /// </summary>
        public string DownloadError { get; set; }

        /// <summary>
        /// 返回的错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 总共用了几毫秒
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// 合并PDF文件接口呈报的参数内容
    /// </summary>
    public class PdfMergeSettings
    {
        /// <summary>
        /// 返回文件名 
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 合并PDF文件的下载地址URL
        /// </summary>
        public List<string> PdfFilesDownloadURLs { get; set; }

        /// <summary>
        /// 要一并取出的文档编号（附件的 file_guid）
        /// </summary>
        public List<string> document_ids { get; set; } = new List<string>();

        /// <summary>
        /// 依次合并的 PDF 文件内容（Base64）
        /// </summary>
        public List<string> input_files { get; set; } = new List<string>();
    }

    /// <summary>
    /// 合并PDF文件的API返回结果对象
    /// 用于接受合并PDF文件服务器端响应。
    /// </summary>
    public class PdfMergeResult
    {
        /// <summary>
        /// 返回代码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 返回的附件ID
        /// </summary>
        public string ReturnAttachId { get; set; }

        /// <summary>
        /// 返回文件名
        /// </summary>
        public string ReturnFileName { get; set; }

        /// <summary>
        /// 返回的错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 下载合并后Pdf文件的预签名URL
        /// </summary>
        public string PreSignedDownloadUrl { get; set; }

        /// <summary>
        /// 预览合并后文件的URL
        /// </summary>
        public string PreSignedPreviewUrl { get; set; }

        /// <summary>
        /// 总共用了几毫秒
        /// </summary>
        public string TotalMilliseconds { get; set; }

        /// <summary>
        /// 合并后的 PDF 文件内容（Base64）
        /// </summary>
        public string document_content { get; set; }

        /// <summary>
        /// 合并后的文件名
        /// </summary>
        public string file_name { get; set; }

        public string message { get; set; }

        public bool result { get; set; }
    }

    /// <summary>
    /// 拆解PDF文件的API参数
    /// 用于接受客户端请求中传递的参数。json 转换为 PdfSplitSettings 对象
    /// </summary>
    public class PdfSplitSettings
    {
        /// <summary>
        /// 文件名 
        /// 要处理文件的名称包括扩展名。此名称将在完成后作为返回信息提供给请求主体，或许进一步处理.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 拆分后的PDF文件下载地址列表
        /// </summary>
        public List<string> PdfFilesDownloadURLs { get; set; }

        /// <summary>
        /// 要拆分的文档编号（附件的 file_guid）
        /// </summary>
        public string document_id { get; set; }
    }

    /// <summary>
    /// 拆分PDF文件的API返回结果对象
    /// 用于接受拆分PDF文件服务器端响应。
    /// </summary>
    public class PdfSplitResult
    {
        /// <summary>
        /// 返回代码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 返回的附件ID
        /// </summary>
        public string ReturnAttachId { get; set; }

        /// <summary>
        /// 返回文件名
        /// </summary>
        public string ReturnFileName { get; set; }

        /// <summary>
        /// 返回的错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 下载分离的Pdf文件预签名URL
        /// </summary>
        public string PreSignedDownloadUrl { get; set; }

        /// <summary>
        /// 总共用了几毫秒
        /// </summary>
        public string TotalMilliseconds { get; set; }

        /// <summary>
        /// 拆分结果：每页一个 PDF 的 ZIP 文件内容（Base64）
        /// </summary>
        public string file { get; set; }

        public string message { get; set; }

        public bool result { get; set; }
    }
    /// <summary>
    /// 获取当前角色所在组织所有部门的结果体
    /// </summary>
    public class SystemDepartmentsResult
    { 
        /// <summary>
        /// 返回代码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 获取当前角色所在组织所有部门的结果体
        /// </summary>
        public List<SystemDepartmentModel> ReturnDepartments { get; set; }

        /// <summary>
        /// 全部部门，每个部门一项（列名 → 值）（单点登录接口）
        /// </summary>
        public List<Dictionary<string, object>> department { get; set; }

        /// <summary>
        /// 失败时的信息（单点登录接口）
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 是否成功（单点登录接口）
        /// </summary>
        public bool result { get; set; }

        /// <summary>
        /// 返回的错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 总共用了几毫秒
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// 当前角色所在组织的部门变理结果体
    /// </summary>
    public class SystemDepartmentModel
    { 
        /// <summary>
        /// 部门ID
        /// </summary>
        public int DeptId { get; set; }

        /// <summary>
        /// 部门编号
        /// </summary>
        public string DeptNo { get; set; }

        /// <summary>
        /// 上级部门ID
        /// </summary>
        public int ParentDept { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string DeptName { get; set; } 

        /// <summary>
        /// 分管副职ID
        /// </summary>
        public string Manager { get; set; }  

        /// <summary>
        /// 部门领导ID
        /// </summary>
        public string Leader { get; set; } 

        /// <summary>
        /// 联系电话
        /// </summary>
        public string TelNo { get; set; } 

        /// <summary>
        /// 部门职能
        /// </summary>
        public string DeptFunc { get; set; }  
    }

    /// <summary>
    /// 获取角色当前功能菜单接口返回的结果体
    /// </summary>
    public class SystemMenuResult
    { 
        /// <summary>
        /// 返回代码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 获取当前角色的菜单结果
        /// </summary>
        public List<SystemMenuModel> ReturnSystemMenu { get; set; }

        /// <summary>
        /// 获取当前角色的菜单功能
        /// </summary>
        public List<SystemFunctionModel> ReturnSystemFunction { get; set; }

        /// <summary>
        /// 当前用户的菜单（MenuId、MenuName、Functions）（单点登录接口）
        /// </summary>
        public List<Dictionary<string, object>> menu { get; set; }

        /// <summary>
        /// 失败时的信息（单点登录接口）
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 是否成功（单点登录接口）
        /// </summary>
        public bool result { get; set; }

        /// <summary>
        /// 返回的错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 总共用了几毫秒
        /// </summary>
        public string TotalMilliseconds { get; set; }
    } 
}
