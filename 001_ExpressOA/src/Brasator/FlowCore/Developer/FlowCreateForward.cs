/*
 * Carries the input for creating a workflow run through the forward path. It holds a flow id, the
 * creating user, a workflow name, per-item text, image and file data, attachment download URLs,
 * and two forwarding strings. It extends FlowCreateInput and adds these members to whatever that
 * base already holds. Every property is a plain get/set over its own backing field with no
 * validation or defaults, so a caller fills the object and a consumer reads the same values back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowCreateForward : FlowCreateInput {
    /// <summary>
    /// This is Int32, while both create result classes hold FlowId as Int64, so a value read from a
    /// result above Int32.MaxValue does not fit back here without a checked or truncating cast.
    /// </summary>
    private Int32 flowId;
    private String createUserId;
    private String workflowName;
    /// <summary>
    /// The list setters store the given reference as is, so a null list stays null and later
    /// changes to the caller's list are seen by any reader of this object.
    /// </summary>
    private List<FlowItemData> itemDataList;
    private List<FlowItemImageData> itemImageDataList;
    private List<FlowItemFileData> itemFileDataList;
    /// <summary>
    /// These are plain URL strings at request level, separate from the per-item URLs in
    /// ItemImageDataList and ItemFileDataList.
    /// </summary>
    private List<String> attachmentDownloadURLs;
    private String forwardHost;
    private String forwardCC;

    public Int32 FlowId {
      // NoInlining on each accessor stops the JIT from inlining it, so every read and write is a
      // real call; it does not change what is stored or returned.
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

    public List<String> AttachmentDownloadURLs {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.attachmentDownloadURLs;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.attachmentDownloadURLs = value;
      }
    }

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
  }
}
