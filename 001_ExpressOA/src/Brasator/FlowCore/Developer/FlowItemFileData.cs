/*
 * Describes one file-type item of a create request by id and name, plus a list of download URLs,
 * so one item can point at several files. The accessors are plain get/set with no checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowItemFileData {
    private String itemId;
    private String itemName;
    /// <summary>
    /// The setter keeps the list reference as given. A null here means no list at all, which is not
    /// the same as an empty list, and readers must handle both.
    /// </summary>
    private List<String> fileDownloadURLs;
    
    public String ItemId {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.itemId;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.itemId = value;
      }
    }

    public String ItemName {
      [MethodImpl(MethodImplOptions.NoInlining)]get {
        return this.itemName;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set {
        this.itemName = value;
      }
    }


    public List<String> FileDownloadURLs {
      [MethodImpl(MethodImplOptions.NoInlining)]get { 
        return this.fileDownloadURLs; 
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set { 
        this.fileDownloadURLs = value; 
      }
    }
  }
}
