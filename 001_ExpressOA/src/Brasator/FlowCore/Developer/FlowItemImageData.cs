/*
 * Describes one image-type item of a create request by id and name, with a single download URL.
 * FlowItemFileData, by contrast, holds a list of URLs per item.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Developer {
  public class FlowItemImageData {
    private String itemId;
    private String itemName;
    /// <summary>
    /// This is one String, so an item carries at most one image. A null leaves the item with no
    /// URL, and nothing here checks the format.
    /// </summary>
    private String imageDownloadURL;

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


    public String ImageDownloadURL {
      [MethodImpl(MethodImplOptions.NoInlining)]get { 
        return this.imageDownloadURL; 
      }
      [MethodImpl(MethodImplOptions.NoInlining)]set { 
        this.imageDownloadURL = value; 
      }
    }
  }
}
