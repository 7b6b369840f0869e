/*
 * EF Core context over PostgreSQL that exposes org_* flow-design data as keyless, read-only entity
 * sets. OnModelCreating maps each entity class to a raw SQL query whose column aliases match the
 * property names, so EF fills the classes below by name. The two helper methods filter Users and
 * flowprivs and run their queries at once. DB._FlowContext supplies the instance that callers such
 * as FlowTaskService use.
 */
using FlowCore;

namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 流程设计的 EF 上下文（PostgreSQL，只读）：各实体是 org_* 表上的查询，列名为属性名
    /// </summary>
    public class FlowContext : DbContext
    {
        /// <summary>
        /// 步骤（MultiOuId 为步骤行 process_id，Prcsid/PrcsId 为步骤编号，UserOp 为经办人）
        /// </summary>
        public DbSet<FlowContextProcess> flowprocESS { get; set; }

        /// <summary>
        /// 流程类型（InSYSTEMTYPE 为流程的表单编号，TypeId 为分类）
        /// </summary>
        public DbSet<FlowContextType> flowtypes { get; set; }

        /// <summary>
        /// Flow categories from org_flow_sort, with sort_name exposed as SortDesc.
        /// </summary>
        public DbSet<FlowContextSort> flowsorts { get; set; }

        /// <summary>
        /// 用户（UserId 为 org_user.id 的文本）
        /// </summary>
        public DbSet<FlowContextUser> Users { get; set; }

        /// <summary>
        /// Forms from org_flow_form; RecoverOrgs is always NULL and Archived is always '0'.
        /// </summary>
        public DbSet<FlowContextForm> flowtypeformss { get; set; }

        /// <summary>
        /// 用户的界面设置（Skin 为主题）
        /// </summary>
        public DbSet<FlowContextUserSocket> Usersocket { get; set; }

        /// <summary>
        /// One row per flow type, holding its category and its flow id as text.
        /// </summary>
        public DbSet<FlowContextPriv> flowprivs { get; set; }

        /// <summary>
        /// 用户（旧版实体名：USER_ID 为 org_user.id 的文本）
        /// </summary>
        public DbSet<FlowContextAccount> User { get; set; }

        /// <summary>
        /// Same entity and query as User: only users with user_status 0.
        /// </summary>
        public DbSet<FlowContextAccount> UserAccount { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Each instance connects with the same DbConfig.ConnectionString used by the ADO.NET
            // helpers.
            optionsBuilder.UseNpgsql(DbConfig.ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // HasNoKey makes each entity keyless, so EF can query it but not track or save it.
            // Prcsid and PrcsId both carry prcs_id, and FlowTypeId and FlowId both carry flow_id.
            // UserOpName lists the names of users whose id appears comma-wrapped in prcs_user.
            // PreSteP collects the steps of the same flow whose prcs_to, with spaces removed and
            // split on commas, contains this step: if step 1 has "2, 3" and step 2 has "3", step 3
            // gets "1,2".
            modelBuilder.Entity<FlowContextProcess>().HasNoKey().ToSqlQuery(
                "SELECT p.process_id AS \"MultiOuId\", p.flow_id AS \"FlowTypeId\", p.flow_id AS \"FlowId\", p.prcs_id AS \"Prcsid\", p.prcs_id AS \"PrcsId\", "
                + "p.prcs_name AS \"PrcsName\", COALESCE(p.prcs_user, '') AS \"UserOp\", COALESCE(p.auto_user, '') AS \"AutoUser\", "
                + "(SELECT string_agg(u.user_name, ',' ORDER BY u.id) FROM org_user u WHERE instr(COALESCE(p.prcs_user, ''), ',' || u.id || ',') > 0) AS \"UserOpName\", "
                + "(SELECT string_agg(s.prcs_id::text, ',' ORDER BY s.prcs_id) FROM org_flow_process s WHERE s.flow_id = p.flow_id "
                + "AND p.prcs_id::text = ANY (string_to_array(replace(COALESCE(s.prcs_to, ''), ' ', ''), ','))) AS \"PreSteP\", p.prcs_to AS \"Delivery\", "
                + "p.allow_back::text AS \"BackMode\", p.comment AS \"Comment\", p.turn_priv AS \"TurnPriv\", p.allow_back AS \"AllowBack\", p.time_out AS \"Timeout\", "
                + "p.forms_title AS \"FormsTitle\", p.forms_id AS \"FormsId\", p.forms_verify_type AS \"FormsVerifyType\", p.forms_attach AS \"FormsAttach\", "
                + "p.user_filter AS \"UserFilter\", p.auto_type AS \"AutoType\", p.user_lock AS \"UserLock\" FROM org_flow_process p");
            // concat_ws skips NULLs, so form ids 5, NULL and 9 give InSYSTEMTYPE "5,9"; TypeId and
            // InProgressMofifyPrivid both repeat sort_id.
            modelBuilder.Entity<FlowContextType>().HasNoKey().ToSqlQuery(
                "SELECT flow_id AS \"FlowId\", flow_no AS \"FlowNo\", sort_id AS \"SortId\", flow_name AS \"FlowName\", flow_type AS \"FlowType\", "
                + "concat_ws(',', form_id, form_id2, form_id3) AS \"InSYSTEMTYPE\", sort_id AS \"TypeId\", sort_id::text AS \"InProgressMofifyPrivid\" FROM org_flow_type");
            modelBuilder.Entity<FlowContextSort>().HasNoKey().ToSqlQuery("SELECT sort_id AS \"SortId\", sort_name AS \"SortDesc\" FROM org_flow_sort");
            modelBuilder.Entity<FlowContextUser>().HasNoKey().ToSqlQuery("SELECT id::text AS \"UserId\", user_name AS \"UserName\" FROM org_user");
            modelBuilder.Entity<FlowContextForm>().HasNoKey().ToSqlQuery(
                "SELECT form_id AS \"FormId\", form_name AS \"FormName\", form_id AS \"InSYSTEMFORM\", NULL::text AS \"RecoverOrgs\", '0' AS \"Archived\" FROM org_flow_form");
            modelBuilder.Entity<FlowContextUserSocket>().HasNoKey().ToSqlQuery("SELECT id::text AS \"Userid\", theme AS \"Skin\" FROM org_user");
            modelBuilder.Entity<FlowContextPriv>().HasNoKey().ToSqlQuery("SELECT sort_id AS \"SortId\", flow_id::text AS \"Priv\" FROM org_flow_type");
            // Only users with user_status = 0, whereas Users and Usersocket read every org_user
            // row.
            modelBuilder.Entity<FlowContextAccount>().HasNoKey().ToSqlQuery("SELECT id::text AS \"USER_ID\", user_name AS \"USER_NAME\" FROM org_user WHERE user_status = 0");
        }

        /// <summary>
        /// 按 org_user.id 列出用户
        /// </summary>
        public IEnumerable<FlowContextUser> ListsProject(IEnumerable<int> userIds)
        {
            // Ids are turned into text because UserId is id::text in the query; Contains becomes
            // an SQL list test, and ToList runs the query at once.
            List<string> listUserId = userIds.Select(id => id.ToString()).ToList();
            return Users.Where(user => listUserId.Contains(user.UserId)).ToList();
        }

        /// <summary>
        /// 分类中各流程的权限级别（Priv 为流程编号）
        /// </summary>
        public IEnumerable<FlowContextPriv> listsprivleveLs(int sortId)
        {
            // Runs the query at once; an unknown sortId gives an empty list.
            return flowprivs.Where(priv => priv.SortId == sortId).ToList();
        }
    }

    /// <summary>
    /// Row shape of the step query; each property is filled from the alias with the same name, so
    /// renaming a property means renaming its alias too.
    /// </summary>
    public class FlowContextProcess
    {
        public int MultiOuId { get; set; }
        public int FlowTypeId { get; set; }
        public int FlowId { get; set; }
        public int? Prcsid { get; set; }
        public int? PrcsId { get; set; }
        public string PrcsName { get; set; }
        public string UserOp { get; set; }
        public string AutoUser { get; set; }
        public string UserOpName { get; set; }
        public string PreSteP { get; set; }
        public string Delivery { get; set; }
        public string BackMode { get; set; }
        public int Comment { get; set; }
        public int TurnPriv { get; set; }
        public int AllowBack { get; set; }
        public int? Timeout { get; set; }
        public string FormsTitle { get; set; }
        public int? FormsId { get; set; }
        public string FormsVerifyType { get; set; }
        public bool FormsAttach { get; set; }
        public int UserFilter { get; set; }
        public int AutoType { get; set; }
        public int UserLock { get; set; }
    }

    public class FlowContextType
    {
        public int FlowId { get; set; }
        public string FlowNo { get; set; }
        public int? SortId { get; set; }
        public string FlowName { get; set; }
        public string FlowType { get; set; }
        public string InSYSTEMTYPE { get; set; }
        public int TypeId { get; set; }
        public string InProgressMofifyPrivid { get; set; }
    }

    public class FlowContextSort
    {
        public int? SortId { get; set; }
        public string SortDesc { get; set; }
    }

    public class FlowContextUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    public class FlowContextForm
    {
        public int FormId { get; set; }
        public string FormName { get; set; }
        public int InSYSTEMFORM { get; set; }
        public string RecoverOrgs { get; set; }
        public string Archived { get; set; }
    }

    public class FlowContextUserSocket
    {
        public string Userid { get; set; }
        public string Skin { get; set; }
    }

    public class FlowContextPriv
    {
        public int SortId { get; set; }
        public string Priv { get; set; }
    }

    public class FlowContextAccount
    {
        public string USER_ID { get; set; }
        public string USER_NAME { get; set; }
    }
}
