/*
 * EF Core context that falls back to Npgsql with DbConfig.ConnectionString in OnConfiguring when
 * the injected options configure no provider.
 */
namespace ExpressOA.DbEntity
{
    /// <summary>
    /// 应用数据库的 EF Core 上下文（PostgreSQL）；以空选项创建时使用 ConnectionStrings:Default
    /// </summary>
    public class ExpOAContext : DbContext
    {
        public ExpOAContext(DbContextOptions<ExpOAContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
                optionsBuilder.UseNpgsql(global::FlowCore.DbConfig.ConnectionString);
        }
    }
}
