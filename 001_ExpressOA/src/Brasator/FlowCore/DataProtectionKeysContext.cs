/*
 * Stores ASP.NET Core Data Protection keys in a database through Entity Framework Core.
 */
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Brasator.FlowCore;
public class DataProtectionKeysContext(DbContextOptions<DataProtectionKeysContext> options) : DbContext(options), IDataProtectionKeyContext
{
	/// <summary>
	/// IDataProtectionKeyContext requires this set, where each stored key is one row.
	/// </summary>
	public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }
}
