/*
 * Integration tests that drive the administrator pages over HTTP through the shared app fixture,
 * then check both the rendered HTML and the database rows behind it. Every test signs in as the
 * administrator on a client made for its own address, and seeds the departments and users it needs
 * straight into PostgreSQL under fresh ids, so tests sharing the database do not collide. Post
 * loads the page first to pick up the anti-forgery token and then submits the form. Scalar reads
 * state back after each step, so steps run in order: a row must exist before the page that lists
 * it is fetched.
 */
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Users, roles, organisation profile, storage overview, staff directory and pickers, signed in as the administrator.
/// </summary>
[Collection("app")]
public class AdminUserRoleTests
{
    /// <summary>
    /// Written as the stored password of every user that NewUser inserts, so those rows start with
    /// a non-null password without going through the app's own password handling.
    /// </summary>
    private const string Sm3OfAdminPassword = "xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=";
    private readonly AppFixture app;

    public AdminUserRoleTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Returns a client already signed in with the fixture's administrator credentials; tests pass
    /// different addresses so that their clients stay apart.
    /// </summary>
    private async Task<HttpClient> Admin(string ip)
    {
        HttpClient client = app.NewClient(ip);
        await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
        return client;
    }

    /// <summary>
    /// Posts a form with the anti-forgery token of the page at url, as a browser would.
    /// </summary>
    private static async Task<string> Post(HttpClient client, string url, Dictionary<string, string> form)
    {
        // The token is read from the same url with any handler parameter removed. For example,
        // "/system/user/new?handler=Check" is fetched as "/system/user/new", so the form page is
        // the one loaded.
        string page = await client.GetStringAsync(Regex.Replace(url, "[?&]handler=[^&]*", ""));
        // The pattern expects the attributes in exactly this order: name, type, value. If no such
        // input is found, Groups[1].Value is empty and the form goes out with an empty token.
        form["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form));
        // Any status other than 200 fails the test here, a redirect included, so callers read
        // refusals from the returned body.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    private static async Task<string> Get(HttpClient client, string url)
    {
        HttpResponseMessage response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await AppFixture.Text(response);
    }

    /// <summary>
    /// Opens a new connection for each query and returns the first column of the first row as the
    /// provider gives it. That means long for count(*), an int for integer columns and DBNull for a
    /// null value, which is why assertions compare against 1L in some places and 1 in others.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Builds "b" plus the first ten hex digits of a new GUID, for example "b3f09a1c2d4", an
    /// 11-character lowercase id. Lowercase matters because the new-user check refuses ids with
    /// capitals.
    /// </summary>
    private static string NewId() => "b" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Adds a department under parent 1 with number 'B' and returns its generated dept_id. The name
    /// is spliced into the SQL text; callers build it from NewId, which holds no quote.
    /// </summary>
    private int NewDepartment(string name) =>
        Convert.ToInt32(Scalar($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ('B', 1, '{name}') RETURNING dept_id"));

    private void NewUser(string userId, int deptId, string more = "", string moreValues = "") =>
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, role_id, dept_id{more}) VALUES ('{userId}', 'Name {userId}', '{Sm3OfAdminPassword}', 1, {deptId}{moreValues})");

    /// <summary>
    /// A complete form that the new-user page accepts. Tests change one key at a time to provoke a
    /// single refusal, and the check theory expects an empty answer when nothing is changed.
    /// </summary>
    private static Dictionary<string, string> NewUserForm(string userId, string deptId) => new()
    {
        ["strUserId"] = userId, ["strUserName"] = "Name " + userId, ["strDeptId"] = deptId, ["strUserPriv"] = "1", ["strSex"] = "1",
        ["strMobile"] = "13900001234", ["strUserNo"] = "B-1", ["strPassword"] = "Init#Pass1", ["strEmailCapacity"] = "0",
        ["strManagementScopeType"] = "all", ["strManagedDepartments"] = "", ["strManagedUsers"] = "", ["strPosition"] = "Clerk", ["strBindIp"] = ""
    };

    [Fact]
    public async Task New_user_is_saved_and_found_by_search_department_list_and_picker()
    {
        HttpClient admin = await Admin("10.12.1.1");
        string id = NewId();
        int deptId = NewDepartment("Dept " + id);

        await Post(admin, "/system/user/new", NewUserForm(id, deptId.ToString()));
        Assert.Equal(deptId, Convert.ToInt32(Scalar($"SELECT dept_id FROM org_user WHERE user_id = '{id}'")));
        Assert.Equal("Clerk", Scalar($"SELECT position FROM org_user WHERE user_id = '{id}' AND sex = 1 AND role_id = 1"));

        // The search filters by name and department, and the department is brand new, so exactly
        // one user can match.
        string search = await Post(admin, "/system/user", new() { ["strUserName"] = id, ["strDeptId"] = deptId.ToString() });
        Assert.Contains("<p id=\"total\">1</p>", search);
        Assert.Contains("<td>Name " + id + "</td>", search);
        Assert.Contains("Dept " + id, search);

        string dept = await Get(admin, "/system/user/dept?dept_id=" + deptId);
        Assert.Contains("<h1 id=\"dept-name\">Dept " + id + "</h1>", dept);
        Assert.Contains("<td>" + id + "</td>", dept);

        // The picker echoes the to_id and to_name query values back as each checkbox's name and
        // data-to-name attributes, under a heading for the user's department.
        string picker = await Get(admin, "/init/select/user_select?to_id=TO_ID&to_name=TO_NAME");
        Assert.Contains("Dept " + id + "</div>", picker);
        Assert.Contains("<input type=\"checkbox\" name=\"TO_ID\" value=\"" + id + "\" data-to-name=\"TO_NAME\" data-name=\"Name " + id + "\" />", picker);

        // The password given on the form is the one the new user signs in with.
        HttpResponseMessage signIn = await AppFixture.SignIn(app.NewClient("10.12.1.2"), id, "Init#Pass1");
        // A successful sign-in answers with a redirect; a 200 means the sign-in page was shown
        // again, which is how the reset test detects a refused password.
        Assert.Equal(HttpStatusCode.Redirect, signIn.StatusCode);
    }

    [Fact]
    public async Task Edit_changes_the_user_and_delete_makes_it_leave()
    {
        HttpClient admin = await Admin("10.12.2.1");
        string id = NewId();
        int deptId = NewDepartment("Dept " + id);
        // The user starts in department 1 with an email address. The edit form sends no email
        // field, and the later count checks that the address survived the edit.
        NewUser(id, 1, ", email", ", 'kept@example.org'");

        Assert.Contains("value=\"Name " + id + "\"", await Get(admin, "/system/user/edit?user_id=" + id));
        string edited = await Post(admin, "/system/user/edit?user_id=" + id, new()
        {
            ["user_id"] = id, ["strUserName"] = "Renamed " + id, ["intDeptId"] = deptId.ToString(), ["strUserPriv"] = "1", ["strSex"] = "1",
            ["strMobile"] = "13800000000", ["strUserNo"] = "E-1", ["isDisabled"] = "true", ["strEmailCapacity"] = "0", ["strBindIp"] = "",
            ["strPosition"] = "Lead", ["strManagementScopeType"] = "department", ["strManagedDepartments"] = deptId.ToString(), ["strManagedUsers"] = ""
        });
        // The page returned after the edit names the managed departments for the "department"
        // scope type.
        Assert.Contains("<span id=\"managed-departments\">Dept " + id + "</span>", edited);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_user WHERE user_id = '{id}' AND user_name = 'Renamed {id}' AND dept_id = {deptId}" +
                                " AND disabled AND sex = 1 AND mobile = '13800000000' AND email = 'kept@example.org'"));
        // The management scope row stores the posted department list as text, here the single id.
        Assert.Equal(deptId.ToString(), Scalar($"SELECT scope_departments FROM org_user_management_scope WHERE user_id = '{id}'"));

        Assert.Contains("Renamed " + id + " (" + id + ")", await Get(admin, "/system/user/delete?user_id=" + id));
        // Deleting keeps the row: user_status becomes 1, and both the user list and the department
        // page stop showing this user.
        Assert.Contains("删除成功", await Post(admin, "/system/user/delete?user_id=" + id, new() { ["user_id"] = id }));
        Assert.Equal(1, Scalar($"SELECT user_status FROM org_user WHERE user_id = '{id}'"));
        Assert.DoesNotContain("<td>" + id + "</td>", await Get(admin, "/system/user"));
        Assert.DoesNotContain("<td>" + id + "</td>", await Get(admin, "/system/user/dept?dept_id=" + deptId));
    }

    [Fact]
    public async Task Admin_resets_a_password_and_the_user_signs_in_with_it()
    {
        HttpClient admin = await Admin("10.12.3.1");
        string id = NewId();
        NewUser(id, 1);

        // The reset page identifies the user by name before any change is made.
        Assert.Contains("<p id=\"user-name\">Name " + id + "</p>", await Get(admin, "/system/user/set_pass?user_id=" + id));
        string reset = await Post(admin, "/system/user/set_pass?user_id=" + id, new() { ["user_id"] = id, ["strPassword"] = "Reset#42x" });
        Assert.Contains("Password reset", reset);

        // After the reset the old password is refused (the sign-in page comes back with 200) and
        // the new one redirects.
        Assert.Equal(HttpStatusCode.OK, (await AppFixture.SignIn(app.NewClient("10.12.3.2"), id, AppFixture.AdminPassword)).StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.SignIn(app.NewClient("10.12.3.3"), id, "Reset#42x")).StatusCode);

        // Without a typed password a random one replaces the old.
        await Post(admin, "/system/user/set_pass?user_id=" + id, new() { ["user_id"] = id, ["strPassword"] = "" });
        // An empty strPassword still replaces the stored value. Only its length is checked: 44
        // characters is the Base64 length of 32 bytes, and the random password itself is never
        // seen.
        string hash = (string)Scalar($"SELECT password FROM org_user WHERE user_id = '{id}'");
        Assert.Equal(44, hash.Length);
        Assert.Equal(HttpStatusCode.OK, (await AppFixture.SignIn(app.NewClient("10.12.3.4"), id, "Reset#42x")).StatusCode);
    }

    [Fact]
    public async Task Role_is_created_edited_and_deleted()
    {
        HttpClient admin = await Admin("10.12.4.1");
        string name = "Role " + NewId();

        // func_ids is stored exactly as posted, the text "1,2".
        Assert.Contains("保存成功", await Post(admin, "/system/role/new", new() { ["strRoleNo"] = "B9", ["strRoleName"] = name, ["strRoleIdString"] = "1,2" }));
        int roleId = Convert.ToInt32(Scalar($"SELECT role_id FROM org_role WHERE role_name = '{name}' AND role_no = 'B9' AND func_ids = '1,2'"));
        Assert.Contains("<td>" + name + "</td>", await Get(admin, "/system/role"));

        Assert.Contains("value=\"" + name + "\"", await Get(admin, "/system/role/edit?role_id=" + roleId));
        await Post(admin, "/system/role/edit?role_id=" + roleId, new() { ["role_id"] = roleId.ToString(), ["strRoleNo"] = "B8", ["strRoleName"] = name + " x", ["strRoleIdString"] = "3" });
        Assert.Equal("3", Scalar($"SELECT func_ids FROM org_role WHERE role_id = {roleId} AND role_name = '{name} x' AND role_no = 'B8'"));

        // Role deletion happens on a plain GET with no anti-forgery token.
        Assert.Contains("删除成功", await Get(admin, "/system/role/delete?role_id=" + roleId));
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_role WHERE role_id = {roleId}"));
    }

    [Fact]
    public async Task Organisation_profile_is_saved_and_shown()
    {
        HttpClient admin = await Admin("10.12.5.1");
        string name = "Org " + NewId();
        await Post(admin, "/system/org", new()
        {
            ["strName"] = name, ["strAddress"] = "1 Main St", ["strPostCode"] = "100000", ["strTelNo"] = "010-1234",
            ["strSiteUrl"] = "http://127.0.0.1/", ["strEmail"] = "office@example.org", ["strMoreInfo"] = "More"
        });
        // Saving keeps org_sys_org at a single row, however many times the profile is posted.
        Assert.Equal(1L, Scalar("SELECT count(*) FROM org_sys_org"));

        string page = await Get(admin, "/system/org");
        Assert.Contains("name=\"strName\" value=\"" + name + "\"", page);
        Assert.Contains("name=\"strEmail\" value=\"office@example.org\"", page);
        Assert.Contains("<textarea name=\"strMoreInfo\">More</textarea>", page);
        // The department pickers show it as the root of the tree.
        Assert.Contains("<p id=\"root\">" + name + "</p>", await Get(admin, "/init/select/dept_single?to_id=T&to_name=N"));
    }

    [Fact]
    public async Task Count_page_counts_users_by_state()
    {
        HttpClient admin = await Admin("10.12.6.1");
        string id = NewId();
        // The first user is disabled but still active; the second, with user_status 1, counts as
        // left.
        NewUser(id, 1, ", disabled", ", true");
        NewUser(id + "x", 1, ", user_status", ", 1");

        string page = await Get(admin, "/system/user/count");
        // Each expected number comes from the same query run now, so users left behind by other
        // tests do not change the outcome.
        Assert.Contains($"<td id=\"total\">{Scalar("SELECT count(*) FROM org_user WHERE user_status = 0")}</td>", page);
        Assert.Contains($"<td id=\"disabled\">{Scalar("SELECT count(*) FROM org_user WHERE user_status = 0 AND disabled")}</td>", page);
        Assert.Contains($"<td id=\"leave\">{Scalar("SELECT count(*) FROM org_user WHERE user_status = 1")}</td>", page);
        Assert.Contains($"<td id=\"null-password\">{Scalar("SELECT count(*) FROM org_user WHERE user_status = 0 AND password IS NULL")}</td>", page);
    }

    [Fact]
    public async Task Storage_overview_shows_the_disk_and_directories()
    {
        string page = await Get(await Admin("10.12.7.1"), "/system/storage");
        // The page reports the file-system root "/" as the drive and a size matching digits, dots
        // or commas followed by GB.
        Assert.Contains("<td id=\"drive\">/</td>", page);
        Assert.Matches("<td id=\"disk-size\">[0-9.,]+GB</td>", page);
        // The temp path is compared with this test process's Path.GetTempPath, so the app host
        // must share it.
        Assert.Contains("<td id=\"temp-path\">" + Path.GetTempPath() + "</td>", page);
    }

    [Fact]
    public async Task Staff_directory_finds_a_colleague_and_hides_a_hidden_mobile()
    {
        HttpClient admin = await Admin("10.12.8.1");
        string id = NewId();
        int deptId = NewDepartment("Dept " + id);
        // The user's mobile number is stored with is_hide_mobile set, which the directory must
        // honour in every view below.
        NewUser(id, deptId, ", mobile, is_hide_mobile, email", ", '13711112222', true, 'dir@example.org'");

        // Department "0" searches across all departments.
        string search = await Post(admin, "/init/departments", new() { ["strUserName"] = id, ["strDeptId"] = "0", ["strMobile"] = "", ["strEmail"] = "" });
        Assert.Contains("<p id=\"total\">1</p>", search);
        Assert.Contains("dir@example.org", search);
        Assert.DoesNotContain("13711112222", search);
        // A hidden number cannot be found by searching for it.
        Assert.Contains("<p id=\"total\">0</p>", await Post(admin, "/init/departments", new() { ["strMobile"] = "13711112222" }));

        string dept = await Get(admin, "/init/departments/dept?dept_id=" + deptId);
        Assert.Contains("<h1 id=\"dept-name\">Dept " + id + "</h1>", dept);
        Assert.Contains(">Name " + id + "</a>", dept);

        string card = await Get(admin, "/init/departments/user?user_id=" + id);
        Assert.Contains("<td id=\"dept-name\">Dept " + id + "</td>", card);
        Assert.Contains("<td id=\"email\">dir@example.org</td>", card);
        // The card keeps the mobile cell but leaves it empty.
        Assert.Contains("<td id=\"mobile\"></td>", card);
    }

    /// <summary>
    /// A null argument keeps the default from NewUserForm. Each other row changes one field:
    /// "admin" is an id that already exists, "Upper" and "" are not lowercase ids, then come a
    /// password, a mail capacity of 100, a missing or non-numeric department and an empty role. The
    /// last row changes nothing and expects an empty answer.
    /// </summary>
    [Theory]
    [InlineData("admin", null, null, null, null, "用户ID已经存在")]
    [InlineData("Upper", null, null, null, null, "用户ID需要小写字母")]
    [InlineData("", null, null, null, null, "用户ID需要小写字母")]
    [InlineData(null, "reset_pass", null, null, null, "口令非法")]
    [InlineData(null, null, "100", null, null, "邮箱服务器没有配置好，现在只能禁用webmail功能")]
    [InlineData(null, null, null, "999999", null, "用户所在部门不存在")]
    [InlineData(null, null, null, "x", null, "用户所在部门不存在")]
    [InlineData(null, null, null, null, "", "用户权限不存在")]
    [InlineData(null, null, null, null, null, "")]
    public async Task New_user_check_refuses_what_cannot_be_saved(string userId, string password, string emailCapacity, string deptId, string role, string expected)
    {
        // When no id is given a fresh one is made, so the all-default row has an id that is free.
        Dictionary<string, string> form = NewUserForm(userId ?? NewId(), deptId ?? "1");
        form["strPassword"] = password ?? form["strPassword"];
        form["strEmailCapacity"] = emailCapacity ?? "0";
        form["strUserPriv"] = role ?? "1";
        // Post loads the token from "/system/user/new" and posts to the Check handler, which
        // answers with the refusal text or an empty string.
        string answer = await Post(await Admin("10.12.9.1"), "/system/user/new?handler=Check", form);
        Assert.Equal(expected, answer);
        // The check saves no user.
        Assert.Equal(userId == "admin" ? 1L : 0L, Scalar($"SELECT count(*) FROM org_user WHERE user_id = '{form["strUserId"]}'"));
    }

    [Fact]
    public async Task Saving_sets_the_new_users_scope_and_a_taken_id_changes_nothing()
    {
        HttpClient admin = await Admin("10.12.10.1");
        string id = NewId();
        Dictionary<string, string> form = NewUserForm(id, "1");
        form["strManagementScopeType"] = "department";
        form["strManagedDepartments"] = "1";
        await Post(admin, "/system/user/new", form);
        Assert.Equal("1", Scalar($"SELECT scope_departments FROM org_user_management_scope WHERE user_id = '{id}'"));
        // The scope row is written for the user being created, never for the signed-in
        // administrator.
        Assert.Equal(0L, Scalar("SELECT count(*) FROM org_user_management_scope WHERE user_id = 'admin'"));

        form["strUserName"] = "Other";
        // The same form is posted again with the same id and a new name, and the answer is a
        // refusal.
        Assert.Contains("用户ID已经存在", await Post(admin, "/system/user/new", form));
        // string_agg joins every row with this id, so a second row or a changed name would both
        // fail this check.
        Assert.Equal("Name " + id, Scalar($"SELECT string_agg(user_name, ',') FROM org_user WHERE user_id = '{id}'"));
    }

    [Fact]
    public async Task Administrator_role_and_a_role_in_use_are_not_deleted()
    {
        HttpClient admin = await Admin("10.12.11.1");
        // A role with only a name, held by one seeded user, so it is in use.
        int roleId = Convert.ToInt32(Scalar("INSERT INTO org_role (role_name) VALUES ('Used role') RETURNING role_id"));
        app.Sql($"INSERT INTO org_user (user_id, user_name, role_id, dept_id) VALUES ('{NewId()}', 'Role user', {roleId}, 1)");

        // Role 1 and the role in use are both refused, and each row is still there afterwards.
        foreach (int id in new[] { 1, roleId })
        {
            Assert.Contains("系统管理员角色或仍有人员的角色不能删除", await Get(admin, "/system/role/delete?role_id=" + id));
            Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_role WHERE role_id = {id}"));
        }
        // Role 1's edit page still shows the administrator role after the refused delete.
        Assert.Contains("System administrator role", await Get(admin, "/system/role/edit?role_id=1"));
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("", false)]
    public async Task Department_picker_offers_all_departments_only_when_asked(string allDepartments, bool offered)
    {
        // all_departments "1" adds the ALL_DEPT option to the picker; an empty value leaves it
        // out.
        string page = await Get(await Admin("10.12.12.1"), "/init/select/dept_select?to_id=T&to_name=N&all_departments=" + allDepartments);
        Assert.Equal(offered, page.Contains("value=\"ALL_DEPT\""));
        // Department 1 is always offered, carrying the to_id and to_name query values as its name
        // and data-to-name attributes.
        Assert.Contains("<input type=\"checkbox\" name=\"T\" value=\"1\" data-to-name=\"N\" data-name=\"ExpressOA\" /> ExpressOA", page);
    }
}
