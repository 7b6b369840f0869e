/*
 * Gives ASP.NET Core Data Protection an Entity Framework Core context whose DataProtectionKeys set
 * stores the protection keys.
 */
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Brasator.FlowCore
{
    //建立一個待保護金鑰的 DbContext 來實做 IDataProtectionKeyContext
    public class DataProtectionKeysContext : DbContext, IDataProtectionKeyContext
    {
        public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }
    }
}
