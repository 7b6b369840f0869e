using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  /// <summary>
  /// Request to create a workflow and forward it to ForwardHost. All three item lists and the
  /// attachment URL list default to null when omitted, so handlers must treat null and empty alike.
  /// </summary>
  public class FlowCreateForward {
    private Int32 flowId;
    private String createUserId;
    private String workflowName;
    private List<FlowItemData> itemDataList;
    private List<FlowItemImageData> itemImageDataList;
    private List<FlowItemFileData> itemFileDataList;
    private List<String> attachmentDownloadURLs;
    private String forwardHost;
    private String forwardCC;

    /// <summary>
    /// A 32-bit flow id, while the created workflow's id in the results is 64-bit. An omitted value
    /// arrives as 0 rather than null.
    /// </summary>
    public Int32 FlowId {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.flowId;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.flowId = value;
      }
    }

    public String CreateUserId {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.createUserId;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.createUserId = value;
      }
    }

    public String WorkflowName {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.workflowName;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.workflowName = value;
      }
    }

    public List<FlowItemData> ItemDataList {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.itemDataList;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.itemDataList = value;
      }
    }

    public List<FlowItemImageData> ItemImageDataList {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.itemImageDataList;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.itemImageDataList = value;
      }
    }

    public List<FlowItemFileData> ItemFileDataList {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.itemFileDataList;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.itemFileDataList = value;
      }
    }

    /// <summary>
    /// Attachment links are plain URLs outside any item. Their download outcome is reported
    /// separately from the image and file errors.
    /// </summary>
    public List<String> AttachmentDownloadURLs {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.attachmentDownloadURLs;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.attachmentDownloadURLs = value;
      }
    }

    /// <summary>
    /// Forward target and copy recipient are free text with no format enforced here.
    /// </summary>
    public String ForwardHost {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.forwardHost;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.forwardHost = value;
      }
    }

    public String ForwardCC {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.forwardCC;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.forwardCC = value;
      }
    }

    /// <summary>
    /// 以下为创建代码使用的成员（同 FlowCreate）：toUserId 为代其发起的用户（org_user.id），createComment 发起意见，runUserId 创建人，
    /// GLO 表单数据，GOLs/itemImages 图片字段，GFLs/itemFileDatas 文件字段，fileList 已存文件编号（流程与工作名称即 FlowId、WorkflowName）
    /// </summary>
    public String toUserId { get; set; }
    public String createComment { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public String CreateComment { get => createComment; set => createComment = value; }
    public String runUserId { get; set; }
    public List<ChildFlowSteps> childFlowSteps { get; set; } = new List<ChildFlowSteps>();
    public List<KV> GOLs { get; set; } = new List<KV>();
    public List<KV> GFLs { get; set; } = new List<KV>();
    public List<FlowCreateItemUrl> itemImages { get; set; } = new List<FlowCreateItemUrl>();
    public List<FlowCreateItemUrl> itemFileDatas { get; set; } = new List<FlowCreateItemUrl>();
    public GlobalVariables GLO { get; set; } = new GlobalVariables();
    public List<FileData> Files { get; set; }
    public String fileList { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public String Attach_ID { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public String Attach_Name { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public Int64 RunId { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public Int64 Flow_Id { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public Int32 RunUserId { get; set; }
  }
}
