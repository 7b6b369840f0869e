/*
 * Holds the outcome of a forward create call: a return code, the created run's id and name, an
 * attachment id, separate texts for general, image and file download errors, an error message and
 * the elapsed time. The alias properties at the end give other names to these members. Because
 * they are marked JsonIgnore, System.Text.Json writes each value once, under its main name.
 * Success is not stored; it is worked out from ReturnCode, so the two always agree.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowCreateForwardResult {
    private String returnCode;
    private Int64 workflowId;
    private String workflowName;
    private String attachmentId;
    private String downloadError;
    private String downloadImageError;
    private String downloadFileError;
    private String errorMessage;
    /// <summary>
    /// This is a String, not a number, so the elapsed time is whatever text the producer formatted,
    /// and callers must parse it to compute with it.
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
    /// FlowId is Int64 like WorkflowId. Unlike the aliases below, it has no JsonIgnore, so it is
    /// serialized as a member of its own.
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
    /// Files aliases only DownloadFileError. DownloadError and DownloadImageError have no alias and
    /// are reached only by their own names.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public String Files { get => DownloadFileError; set => DownloadFileError = value; }
    /// <summary>
    /// The getter is true only when ReturnCode equals FlowApi.Success, so a null or any other code
    /// reads false. Setting it writes FlowApi.Success or FlowApi.Failure into ReturnCode and
    /// discards any more specific code stored before.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Boolean Success { get => ReturnCode == FlowApi.Success; set => ReturnCode = value ? FlowApi.Success : FlowApi.Failure; }
    /// <summary>
    /// RunId and RunName read and write WorkflowId and WorkflowName directly, so setting either
    /// name changes the other at once.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Int64 RunId { get => WorkflowId; set => WorkflowId = value; }
    [System.Text.Json.Serialization.JsonIgnore]
    public String RunName { get => WorkflowName; set => WorkflowName = value; }
  }
}
