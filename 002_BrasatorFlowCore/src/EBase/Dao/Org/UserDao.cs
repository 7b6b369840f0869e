/*
 * Reads and writes user rows in org_user with parameterised SQL. The user_status column separates
 * active users from departed ones. Most selects and TotalNumber keep status 0, Delete sets status
 * 1, and SelectDepartedByUserId and TotalNumberDeparted look at status 1. Profile edits are split
 * into narrow updates keyed by user_id, each touching only its own columns. The secure-mobile
 * methods report success through the count of rows they changed.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 用户表 org_user 的数据访问（user_status：0 在职，1 离职）
    /// </summary>
    public static class UserDao
    {
        /// <summary>
        /// Listing columns for the Base selects. They leave out password, bind_ip, birthday, remark
        /// and the preference columns.
        /// </summary>
        private const string BaseColumns = "id, user_id, user_no, user_name, role_id, dept_id, position, disabled, user_status, sex, mobile, is_hide_mobile, tel_dept, email, photo_avatar";

        /// <summary>
        /// Returns the first result table, which is empty when nothing matches.
        /// </summary>
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        private static SqlParameter Param(string name, object value)
        {
            // A null value becomes DBNull, so the column is set to NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// C# picks this overload for DateTime? arguments. The parameter is typed as Date, and a
        /// value with no date is sent as NULL.
        /// </summary>
        private static SqlParameter Param(string name, DateTime? value)
        {
            return new SqlParameter(name, SqlDbType.Date) { Value = value.HasValue ? value.Value : DBNull.Value };
        }

        public static DataTable GetAll()
        {
            // Returns only active users, ordered by id.
            return Query("SELECT * FROM org_user WHERE user_status = 0 ORDER BY id");
        }

        public static DataTable SelectBaseAll()
        {
            return Query("SELECT " + BaseColumns + " FROM org_user WHERE user_status = 0 ORDER BY id");
        }

        public static DataTable SelectByUserId(string userId)
        {
            // Matching here is exact, while IsExists ignores case. A departed user yields an empty
            // table.
            return Query("SELECT * FROM org_user WHERE user_id = @user_id AND user_status = 0", Param("@user_id", userId));
        }

        public static DataTable SelectDepartedByUserId(string userId)
        {
            // Same lookup, but restricted to departed users, so a user removed by Delete can still
            // be found.
            return Query("SELECT * FROM org_user WHERE user_id = @user_id AND user_status = 1", Param("@user_id", userId));
        }

        public static DataTable SelectByDeptId(int deptId)
        {
            return Query("SELECT * FROM org_user WHERE dept_id = @dept_id AND user_status = 0 ORDER BY id", Param("@dept_id", deptId));
        }

        public static DataTable SelectBaseByDeptId(int deptId)
        {
            return Query("SELECT " + BaseColumns + " FROM org_user WHERE dept_id = @dept_id AND user_status = 0 ORDER BY id", Param("@dept_id", deptId));
        }

        /// <summary>
        /// Insert and Update share this one parameter set. Parameters bind by name, so each
        /// statement uses only the names it mentions.
        /// </summary>
        private static SqlParameter[] Params(UserData data)
        {
            return new[]
            {
                Param("@user_id", data.UserId), Param("@user_no", data.UserNo), Param("@user_name", data.UserName),
                Param("@password", data.Password), Param("@role_id", data.RoleId), Param("@dept_id", data.DeptId),
                Param("@position", data.Position), Param("@disabled", data.Disabled), Param("@bind_ip", data.BindIp),
                Param("@email_capacity", data.EmailCapacity), Param("@sex", data.Sex), Param("@mobile", data.Mobile),
                Param("@is_hide_mobile", data.IsHideMobile), Param("@tel_dept", data.TelDept), Param("@email", data.Email),
                Param("@birthday", data.Birthday), Param("@remark", data.Remark)
            };
        }

        public static void Insert(UserData data)
        {
            // user_status is not in the column list, so the new row takes whatever value the table
            // supplies for it.
            Execute("INSERT INTO org_user (user_id, user_no, user_name, password, role_id, dept_id, position, disabled, bind_ip, email_capacity, sex, mobile, is_hide_mobile, tel_dept, email, birthday, remark)" +
                " VALUES (@user_id, @user_no, @user_name, @password, @role_id, @dept_id, @position, @disabled, @bind_ip, @email_capacity, @sex, @mobile, @is_hide_mobile, @tel_dept, @email, @birthday, @remark)", Params(data));
        }

        public static void Update(UserData data)
        {
            // Keyed by user_id. Password and preference columns stay unchanged; passwords go
            // through SetPassword or AdminSetPassword.
            Execute("UPDATE org_user SET user_no = @user_no, user_name = @user_name, role_id = @role_id, dept_id = @dept_id, position = @position, disabled = @disabled, bind_ip = @bind_ip," +
                " email_capacity = @email_capacity, sex = @sex, mobile = @mobile, is_hide_mobile = @is_hide_mobile, tel_dept = @tel_dept, email = @email, birthday = @birthday, remark = @remark" +
                " WHERE user_id = @user_id", Params(data));
        }

        public static void UpdatePersonal(UserData data)
        {
            // Covers only the fields users edit about themselves. Role, department and status stay
            // as they are.
            Execute("UPDATE org_user SET sex = @sex, birthday = @birthday, mobile = @mobile, is_hide_mobile = @is_hide_mobile, tel_dept = @tel_dept, email = @email, remark = @remark WHERE user_id = @user_id",
                Param("@sex", data.Sex), Param("@birthday", data.Birthday), Param("@mobile", data.Mobile), Param("@is_hide_mobile", data.IsHideMobile),
                Param("@tel_dept", data.TelDept), Param("@email", data.Email), Param("@remark", data.Remark), Param("@user_id", data.UserId));
        }

        public static void UpdateIM(UserData data)
        {
            // Covers only the instant-messaging account columns.
            Execute("UPDATE org_user SET wechat = @wechat, linkedin = @linkedin, whatsapp = @whatsapp, messenger = @messenger, teams = @teams WHERE user_id = @user_id",
                Param("@wechat", data.WeChat), Param("@linkedin", data.LinkedIn), Param("@whatsapp", data.WhatsApp), Param("@messenger", data.Messenger),
                Param("@teams", data.Teams), Param("@user_id", data.UserId));
        }

        public static void UpdatePersonal2(string userId, string theme, string defaultMenu, bool isNotificationAutoPop)
        {
            // Display preferences. The bool is sent as a boolean parameter value.
            Execute("UPDATE org_user SET theme = @theme, default_menu = @default_menu, notification_auto_pop = @pop WHERE user_id = @user_id",
                Param("@theme", theme), Param("@default_menu", defaultMenu), Param("@pop", isNotificationAutoPop), Param("@user_id", userId));
        }

        public static void SetPassword(string userId, string hash)
        {
            // The hash is stored exactly as given, so any hashing happens in the caller.
            // last_change_pass takes the database's current time.
            Execute("UPDATE org_user SET password = @password, last_change_pass = now() WHERE user_id = @user_id", Param("@password", hash), Param("@user_id", userId));
        }

        /// <summary>
        /// 管理员重置密码：不记修改时间，用户下次登录须自行修改
        /// </summary>
        public static void AdminSetPassword(string userId, string hash)
        {
            Execute("UPDATE org_user SET password = @password, last_change_pass = NULL WHERE user_id = @user_id", Param("@password", hash), Param("@user_id", userId));
        }

        public static bool BindSecureMobile(string userId, string secureMobile)
        {
            // The CTE updates only when secure_mobile is NULL or empty and returns one row per
            // update. count(*) is therefore 1 when the number was bound, and 0 when a number was
            // already set or no such user exists.
            object n = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH u AS (UPDATE org_user SET secure_mobile = @secure_mobile WHERE user_id = @user_id AND COALESCE(secure_mobile, '') = '' RETURNING 1) SELECT count(*) FROM u",
                Param("@secure_mobile", secureMobile), Param("@user_id", userId));
            // For example, a stored '' gives a count of 1 and true, while an already stored number
            // gives 0 and false.
            return Convert.ToInt32(n) > 0;
        }

        public static bool ChangeSecureMobile(string userId, string oldSecureMobile, string newSecureMobile)
        {
            // Compare-and-set: the number changes only if the stored secure_mobile equals
            // oldSecureMobile. A mismatch or a stored NULL leaves the row alone and gives a count
            // of 0.
            object n = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH u AS (UPDATE org_user SET secure_mobile = @new_mobile WHERE user_id = @user_id AND secure_mobile = @old_mobile RETURNING 1) SELECT count(*) FROM u",
                Param("@new_mobile", newSecureMobile), Param("@user_id", userId), Param("@old_mobile", oldSecureMobile));
            return Convert.ToInt32(n) > 0;
        }

        public static void ClearSecureMobile(string userId)
        {
            // Unlike Bind and Change, this runs unconditionally. Afterwards a later
            // BindSecureMobile can succeed again.
            Execute("UPDATE org_user SET secure_mobile = NULL WHERE user_id = @user_id", Param("@user_id", userId));
        }

        public static bool IsExists(string userId)
        {
            // Ignores case and counts users of every status, so an id held by a departed user
            // still counts as taken.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_user WHERE lower(user_id) = lower(@user_id)", Param("@user_id", userId))) > 0;
        }

        public static int TotalNumber()
        {
            // Counts active users only.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, "SELECT count(*) FROM org_user WHERE user_status = 0"));
        }

        /// <summary>
        /// 离职用户数
        /// </summary>
        public static int TotalNumberDeparted()
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, "SELECT count(*) FROM org_user WHERE user_status = 1"));
        }

        public static string GetPhotoAvatar(string userId)
        {
            // Convert.ToString yields an empty string when the user is missing or the avatar is
            // NULL. Status is not filtered.
            return Convert.ToString(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT photo_avatar FROM org_user WHERE user_id = @user_id", Param("@user_id", userId)));
        }

        public static void UpdateCulture(string userId, string culture)
        {
            Execute("UPDATE org_user SET culture = @culture WHERE user_id = @user_id", Param("@culture", culture), Param("@user_id", userId));
        }

        public static void UpdatePhotoAvatar(string userId, string photoAvatar)
        {
            Execute("UPDATE org_user SET photo_avatar = @photo_avatar WHERE user_id = @user_id", Param("@photo_avatar", photoAvatar), Param("@user_id", userId));
        }

        public static void DeletePhotoAvatar(string userId)
        {
            Execute("UPDATE org_user SET photo_avatar = NULL WHERE user_id = @user_id", Param("@user_id", userId));
        }

        public static void SetESignConfig(string userId, string color, string tipSize)
        {
            // Both values are stored as the given strings.
            Execute("UPDATE org_user SET esign_color = @color, esign_tip_size = @tip_size WHERE user_id = @user_id",
                Param("@color", color), Param("@tip_size", tipSize), Param("@user_id", userId));
        }

        /// <summary>
        /// 删除用户：标记为离职，保留其历史数据
        /// </summary>
        public static void Delete(string userId)
        {
            // Queries that filter on user_status = 0 skip this user from then on.
            Execute("UPDATE org_user SET user_status = 1 WHERE user_id = @user_id", Param("@user_id", userId));
        }
    }
}
