/*
 * EF Core model for announcements, their reading scope, articles and replies. OnModelCreating sets
 * tables and keys, then turns every property name into a lower-case underscored column and gives
 * every date property the type timestamp without time zone. After that it overrides the article
 * and reply columns whose names differ; these overrides must come after the loop, or the loop
 * would overwrite them.
 */
using System.Text.RegularExpressions;
using ZalvaDex.Models;

namespace ZalvaDex.Unrestricted
{
    /// <summary>
    /// 公告数据库上下文（PostgreSQL）：OfficeAnnouncement 即表 org_announcement，OfficeAnnouncementToId 即表 org_announcement_to；
    /// 列名为属性名的小写下划线形式。文章 CmsPost 即表 org_cms_post，回复 CmsComment 即表 org_cms_comment（列名见下）
    /// </summary>
    public class MyDbContext : DbContext
    {
        public MyDbContext(DbContextOptions<MyDbContext> options) : base(options)
        {
        }

        public DbSet<OfficeAnnouncement> OfficeAnnouncement { get; set; }

        public DbSet<OfficeAnnouncementToId> OfficeAnnouncementToId { get; set; }

        public DbSet<CmsComment> CmsComment { get; set; }

        public DbSet<CmsPost> CmsPost { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OfficeAnnouncement>().ToTable("org_announcement").HasKey(e => e.AnnouncementId);
            // Scope rows are keyed by the announcement's own id, one row per announcement, so that
            // id is never generated and the caller must set it.
            modelBuilder.Entity<OfficeAnnouncementToId>().ToTable("org_announcement_to").HasKey(e => e.AnnouncementId);
            modelBuilder.Entity<OfficeAnnouncementToId>().Property(e => e.AnnouncementId).ValueGeneratedNever();
            modelBuilder.Entity<CmsPost>().ToTable("org_cms_post").HasKey(e => e.ListId);
            modelBuilder.Entity<CmsComment>().ToTable("org_cms_comment").HasKey(e => e.CommId);
            // Reply ids are also never generated; they must be assigned before insert.
            modelBuilder.Entity<CmsComment>().Property(e => e.CommId).ValueGeneratedNever();
            // The long user id is converted to and from text for this column.
            modelBuilder.Entity<CmsComment>().Property(e => e.UserId).HasConversion<string>();
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var property in entity.GetProperties())
                {
                    // The lookbehind inserts "_" only before a capital that follows a lower-case
                    // letter: AnnouncementId becomes announcement_id, IsComPriv becomes
                    // is_com_priv and ToId becomes to_id.
                    property.SetColumnName(Regex.Replace(property.Name, "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant());
                    if (property.ClrType == typeof(DateTime) || property.ClrType == typeof(DateTime?))
                    {
                        // Nullable and non-nullable dates both get this type, so values are stored
                        // without a time-zone offset.
                        property.SetColumnType("timestamp without time zone");
                    }
                }
            }
            // 文章与回复的列名与属性名不同的
            modelBuilder.Entity<CmsPost>().Property(e => e.ListId).HasColumnName("post_id");
            modelBuilder.Entity<CmsPost>().Property(e => e.LastTime).HasColumnName("last_modify_time");
            modelBuilder.Entity<CmsComment>().Property(e => e.CommId).HasColumnName("comment_id");
            modelBuilder.Entity<CmsComment>().Property(e => e.ListId).HasColumnName("post_id");
            modelBuilder.Entity<CmsComment>().Property(e => e.CommContent).HasColumnName("comment_content");
            modelBuilder.Entity<CmsComment>().Property(e => e.PostTime).HasColumnName("comment_time");
            modelBuilder.Entity<CmsComment>().Property(e => e.PostUser).HasColumnName("user_name");
            modelBuilder.Entity<CmsComment>().Property(e => e.CommIdReply).HasColumnName("reply_to");
        }
    }
}
