using System.Text.RegularExpressions;
using ZalvaDex.Models;

namespace ZalvaDex.Unrestricted
{
    /// <summary>
    /// 公告数据库上下文（PostgreSQL）：OfficeAnnouncement 即表 org_announcement，OfficeAnnouncementToId 即表 org_announcement_to；
    /// 列名为属性名的小写下划线形式
    /// </summary>
    public class MyDbContext : DbContext
    {
        public MyDbContext(DbContextOptions<MyDbContext> options) : base(options)
        {
        }

        public DbSet<OfficeAnnouncement> OfficeAnnouncement { get; set; }

        public DbSet<OfficeAnnouncementToId> OfficeAnnouncementToId { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OfficeAnnouncement>().ToTable("org_announcement").HasKey(e => e.AnnouncementId);
            modelBuilder.Entity<OfficeAnnouncementToId>().ToTable("org_announcement_to").HasKey(e => e.AnnouncementId);
            modelBuilder.Entity<OfficeAnnouncementToId>().Property(e => e.AnnouncementId).ValueGeneratedNever();
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var property in entity.GetProperties())
                {
                    property.SetColumnName(Regex.Replace(property.Name, "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant());
                    if (property.ClrType == typeof(DateTime) || property.ClrType == typeof(DateTime?))
                    {
                        property.SetColumnType("timestamp without time zone");
                    }
                }
            }
        }
    }
}
