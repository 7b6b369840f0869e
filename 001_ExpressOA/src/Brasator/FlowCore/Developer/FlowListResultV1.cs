/*
 * Has the same five members, types and plain accessors as FlowListResult, but the two are separate
 * classes with no shared base. One cannot be assigned to the other, so code that handles both
 * needs a copy step or two code paths.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowListResultV1 {
    private String returnCode;
    /// <summary>
    /// As in FlowListResult, this count is independent of FlowList.Count. For example, a total of
    /// 120 with 20 returned entries is a valid state.
    /// </summary>
    private Int64 totalItems;
    private List<FlowRunBase> flowList;
    private String errorMessage;
    /// <summary>
    /// Elapsed time is text, so a caller must parse it and must allow for null or a malformed
    /// value.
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
