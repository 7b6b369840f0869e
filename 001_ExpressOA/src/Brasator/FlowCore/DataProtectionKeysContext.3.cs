using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Brasator.FlowCore;

/// <summary>
/// 这是Asp.Net Cookie 保存的数据 Key KeyRing 存储
/// </summary>
public class DataProtectionKeysContext : DbContext, IDataProtectionKeyContext
{
    /// <summary>
    /// Data Protection stores and reads its key ring through this set.
    /// </summary>
    public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }
}
