using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Web;
using Azure;
using Azure.Core;
using Azure.Storage.Blobs;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office.Drawing;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using ExpressOA.Base;
using ExpressOA.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 工作流执行API结果
    /// </summary>
    public class FlowRunActionResult
    {
        /// <summary>
        /// 返回编码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public string WorkflowName { get; set; }

        /// <summary>
        /// 流程是否存在
        /// </summary>
        public bool IsExist { get; set; } = true;

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 转交前执行公式消息
        /// </summary>
        public string ForwardOutFormulaMessage { get; set; }

        /// <summary>
        /// 转交前校验条件消息
        /// </summary>
        public string ForwardOutConditionMessage { get; set; }

        /// <summary>
        /// 转交后执行公式消息
        /// </summary>
        public string ForwardInFormulaMessage { get; set; }

        /// <summary>
        /// 转交后校验条件消息
        /// </summary>
        public string ForwardInConditionMessage { get; set; }

        /// <summary>
        /// 总毫秒数
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// 流程跟帖POST请求
    /// </summary>
    public class FlowRunCommentPost
    {
        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 跟帖人ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 跟帖内容
        /// </summary>
        public string CommentContent { get; set; }

        /// <summary>
        /// 附件下载链接列表
        /// </summary>
        public List<string> AttachmentDownloadURLs { get; set; } = new List<string>();
    }

    /// <summary>
    /// 流程跟帖POST结果
    /// </summary>
    public class FlowRunCommentPostResult
    {
        /// <summary>
        /// 返回编码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 流程是否存在
        /// </summary>
        public bool IsExist { get; set; } = true;

        /// <summary>
        /// 跟帖人是否具有跟帖权限
        /// </summary>
        public bool IsHaveCommentPermission { get; set; } = true;

        /// <summary>
        /// 下载到的附件ID
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        /// 下载产生的错误消息列表
        /// </summary>
        public string DownloadError { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 毫秒数
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// 流程取数GET结果
    /// </summary>
    public class FlowRunDataGetResult
    {
        /// <summary>
        /// 返回编码
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public string WorkflowName { get; set; }

        /// <summary>
        /// 流程是否存在
        /// </summary>
        public bool IsExist { get; set; } = true;

        /// <summary>
        /// 是否具有浏览、或打印权限
        /// </summary>
        public bool IsHaveViewOrPrintPermissions { get; set; } = true;

        /// <summary>
        /// 流程取数数据列表
        /// </summary>
        public List<FlowRunDataItem> FlowRunDataList { get; set; } = new List<FlowRunDataItem>();

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 总毫秒数
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// 流程取数数据
    /// </summary>
    public class FlowRunDataItem
    {
        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 数据ID
        /// </summary>
        public long DataId { get; set; }

        /// <summary>
        /// 数据项ID
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// 数据项名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 数据项值
        /// </summary>
        public string ItemData { get; set; }

        /// <summary>
        /// 数据所属步骤ID
        /// </summary>
        public int? ItemPrcsId { get; set; }

        /// <summary>
        /// 数据所属步骤名称
        /// </summary>
        public string ItemPrcsName { get; set; }

        /// <summary>
        /// 经办人ID
        /// </summary>
        public string ItemUserId { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string ItemUserName { get; set; }

        /// <summary>
        /// 人员所在部门名称
        /// </summary>
        public string ItemDeptName { get; set; }

        /// <summary>
        /// 所属步骤保存时的IP地址
        /// </summary>
        public string ItemIp { get; set; }

        /// <summary>
        /// 所属步骤保存时间
        /// </summary>
        public DateTime? ItemTime { get; set; }
    }

    /// <summary>
    /// 流程取数POST请求
    /// </summary>
    public class FlowRunDataPost
    {
        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 流程数据列表
        /// </summary>
        public List<FlowItemData> ItemDataList { get; set; } = new List<FlowItemData>();

        /// <summary>
        /// 流程图片数据列表
        /// </summary>
        public List<FlowItemImageData> ItemImageDataList { get; set; } = new List<FlowItemImageData>();

        /// <summary>
        /// 流程文件数据列表
        /// </summary>
        public List<FlowItemFileData> ItemFileDataList { get; set; } = new List<FlowItemFileData>();

        /// <summary>
        /// 附件下载链接列表
        /// </summary>
        public List<string> AttachmentDownloadURLs { get; set; } = new List<string>();
    }
}
