/*
 * Holds the outcome of a plain create call. It has the same members, types and JsonIgnore aliases
 * as FlowCreateForwardResult, but the two are separate classes with no shared base. A change to
 * one is not reflected in the other and must be copied by hand. Every accessor is a direct read or
 * write of its field, except Success, which is computed from ReturnCode.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowCreateResult {
    private String returnCode;
    private Int64 workflowId;
    private String workflowName;
    private String attachmentId;
    private String downloadError;
    private String downloadImageError;
    private String downloadFileError;
    private String errorMessage;
    /// <summary>
    /// The elapsed time is kept as text. A reader that needs a number must parse it and handle a
    /// null or malformed value itself.
    /// </summary>
    private String totalMilliseconds;
    
    public String ReturnCode {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.returnCode;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.returnCode = value;
      }
    }

    public Int64 WorkflowId {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.workflowId;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.workflowId = value;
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

    public String AttachmentId {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.attachmentId;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.attachmentId = value;
      }
    }

    public String DownloadError {
      [MethodImpl(MethodImplOptions.NoInlining)]get { 
        return this.downloadError;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set { 
        this.downloadError = value;
      }
    }

    public String DownloadImageError {
      [MethodImpl(MethodImplOptions.NoInlining)]get { 
        return this.downloadImageError; 
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set { 
        this.downloadImageError = value; 
      }
    }

    public String DownloadFileError {
      [MethodImpl(MethodImplOptions.NoInlining)]get { 
        return this.downloadFileError; 
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set { 
        this.downloadFileError = value; 
      }
    }

    public String ErrorMessage {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.errorMessage;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.errorMessage = value;
      }
    }

    public String TotalMilliseconds {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.totalMilliseconds;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.totalMilliseconds = value;
      }
    }



    /// <summary>
    /// This is Int64, wider than the Int32 FlowId on FlowCreateForward. It carries no JsonIgnore,
    /// so it appears in the serialized JSON next to the other main members.
    /// </summary>
    private Int64 flowId;
    /// <summary>
    /// 流程编号
    /// </summary>
    public Int64 FlowId {
      get {
        return this.flowId;
      }
      set {
        this.flowId = value;
      }
    }
    /// <summary>
    /// 以下为创建代码使用的名称，对应上面的成员（不另出现在 JSON 中）
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public String Error { get => ErrorMessage; set => ErrorMessage = value; }
    /// <summary>
    /// The aliases hold no state of their own. Each one forwards to a main property, so reading
    /// Error returns exactly what ErrorMessage holds, including null.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public String Files { get => DownloadFileError; set => DownloadFileError = value; }
    /// <summary>
    /// The getter compares ReturnCode with FlowApi.Success, so a code never set reads false.
    /// Assigning false writes FlowApi.Failure and overwrites any other code that was there.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Boolean Success { get => ReturnCode == FlowApi.Success; set => ReturnCode = value ? FlowApi.Success : FlowApi.Failure; }
    [System.Text.Json.Serialization.JsonIgnore]
    public Int64 RunId { get => WorkflowId; set => WorkflowId = value; }
    /// <summary>
    /// JsonIgnore keeps RunName out of the JSON, so the name is written only once, as WorkflowName.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public String RunName { get => WorkflowName; set => WorkflowName = value; }
  }
}
