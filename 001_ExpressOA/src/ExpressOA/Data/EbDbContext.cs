/*
 * Entity Framework context over the team tables and views on PostgreSQL; Create builds it from the
 * shared connection string. OnModelCreating first maps each entity to its table and sets the few
 * column names that differ. It then converts every remaining property name to snake_case and
 * forces DateTime columns to timestamp without time zone.
 */
using System.Text.RegularExpressions;

namespace ExpressOA.Data
{
    /// <summary>
    /// 团队页面的数据库上下文（PostgreSQL）：实体即 schema.sql 中的视图，列名为属性名的小写下划线形式
    /// </summary>
    public class EbDbContext : DbContext
    {
        public EbDbContext(DbContextOptions<EbDbContext> options) : base(options)
        {
        }

        public static EbDbContext Create()
        {
            return new EbDbContext(new DbContextOptionsBuilder<EbDbContext>().UseNpgsql(global::FlowCore.DbConfig.ConnectionString).Options);
        }

        public DbSet<Team> Team { get; set; }

        public DbSet<EBUsers> EBUsers { get; set; }

        public DbSet<Attach> Attach { get; set; }

        public DbSet<TeamProgress> TeamProgress { get; set; }

        public DbSet<TeamReview> TeamReview { get; set; }

        public DbSet<TeamLog> TeamLog { get; set; }

        public DbSet<TeamDoneLog> TeamDoneLog { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Team>().ToTable("team").Property(e => e.CreatedBy).HasColumnName("createdby");
            modelBuilder.Entity<EBUsers>().ToTable("eb_users", "eb");
            modelBuilder.Entity<Attach>().ToTable("attach").Property(e => e.TeamId).HasColumnName("tbl_id");
            // TeamProgress and TeamReview are keyed by TeamId rather than by an Id property.
            modelBuilder.Entity<TeamProgress>().ToTable("team_progress").HasKey(e => e.TeamId);
            modelBuilder.Entity<TeamReview>().ToTable("team_review").HasKey(e => e.TeamId);
            modelBuilder.Entity<TeamLog>().ToTable("team_log").Property(e => e.TeamLog1).HasColumnName("team_log");
            modelBuilder.Entity<TeamDoneLog>().ToTable("team_done_log");
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var property in entity.GetProperties())
                {
                    // Only properties still carrying their default name, equal to the property
                    // name, are renamed, so the explicit names set above are kept. The regex puts
                    // an underscore before each capital that follows a lower-case letter, so
                    // CreateTime becomes create_time and FileId becomes file_id.
                    if (property.GetColumnName() == property.Name)
                    {
                        property.SetColumnName(Regex.Replace(property.Name, "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant());
                    }
                    // Setting the column type explicitly makes both DateTime and DateTime? map to
                    // timestamp without time zone, instead of the provider's default type.
                    if (property.ClrType == typeof(DateTime) || property.ClrType == typeof(DateTime?))
                    {
                        property.SetColumnType("timestamp without time zone");
                    }
                }
            }
        }
    }
}
