/*
 * Holds the reply to a flow list query: a return code, a total item count, the returned
 * FlowRunBase entries, an error message and the elapsed time. All members are plain get/set
 * properties with no derived values or aliases, unlike the create result classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowListResult {
    private String returnCode;
    /// <summary>
    /// TotalItems is set on its own, apart from FlowList. It can count all matches while FlowList
    /// holds only the entries returned, and nothing here keeps the two in step.
    /// </summary>
    private Int64 totalItems;
    private List<FlowRunBase> flowList;
    private String errorMessage;
    /// <summary>
    /// This is a String, as in the create results, not a numeric duration.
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

    public Int64 TotalItems {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.totalItems;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.totalItems = value;
      }
    }

    public List<FlowRunBase> FlowList {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.flowList;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.flowList = value;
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
  }
}
