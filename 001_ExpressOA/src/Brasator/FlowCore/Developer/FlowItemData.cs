/*
 * Holds one form item's text value for a create request: an item id, an item name and a data
 * string, each a plain get/set with no validation or default.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowItemData {
    private String itemId;
    private String itemName;
    /// <summary>
    /// ItemData is a single String. The image and file item types carry download URLs instead of
    /// inline data.
    /// </summary>
    private String itemData;
    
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

    public String ItemData {
      [MethodImpl(MethodImplOptions.NoInlining)]get { 
        return this.itemData;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set { 
        this.itemData = value;
      }
    }
  }
}
