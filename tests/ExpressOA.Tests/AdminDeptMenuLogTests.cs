/*
 * Integration tests that drive the department, menu-function and log pages through the shared
 * AppFixture host as a signed-in administrator, seeding and checking rows directly in the
 * PostgreSQL test database. Forms go through Post, which first fetches a page to pick up its
 * anti-forgery token, and results are read back with Scalar. Names come from Unique so repeated
 * runs against the same database do not collide, and each client sends its own forwarded address.
 */
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

namespace ExpressOA.Tests;

/// <summary>
/// Shares one AppFixture instance, and so one running app and database, with the other classes in
/// the "app" collection.
/// </summary>
[Collection("app")]
public class AdminDeptMenuLogTests
{
    private readonly AppFixture app;

    public AdminDeptMenuLogTests(AppFixture app) => this.app = app;

    private async Task<HttpClient> Admin(string ip)
    {
        HttpClient client = app.NewClient(ip);
        await AppFixture.SignIn(client, AppFixture.AdminUser, AppFixture.AdminPassword);
        return client;
    }

    /// <summary>
    /// Posts a form the way a browser does: the anti-forgery token is read from the page first.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string page, string url, Dictionary<string, string> form)
    {
        string html = await client.GetStringAsync(page);
        // Overwrites any token key the caller put in the form; the fetched page must render the
        // hidden field with its attributes in exactly this order, or no token is found.
        form["__RequestVerificationToken"] = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Opens a fresh connection per call; the returned object keeps the database type, so count(*)
    /// comes back as a long (hence 1L in the asserts) and int columns come back as int.
    /// </summary>
    private object Scalar(string sql)
    {
        using NpgsqlConnection connection = new NpgsqlConnection(app.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens and the first 10 are kept, so
    /// Unique("Sales") gives something like Sales3f2a9c01bd.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// A null code is written as SQL NULL rather than as a quoted string; the (int) unboxing needs
    /// dept_id to come back as a 32-bit integer.
    /// </summary>
    private int NewDept(string name, int parent, string no = null) =>
        (int)Scalar($"INSERT INTO org_department (dept_no, parent_dept, dept_name) VALUES ({(no == null ? "NULL" : "'" + no + "'")}, {parent}, '{name}') RETURNING dept_id");

    private int NewMenu() => (int)Scalar($"INSERT INTO org_menu (menu_name) VALUES ('{Unique("Menu")}') RETURNING menu_id");

    /// <summary>
    /// Uses the field names of the edit page; parent "-1" is the top-level choice, which the edit
    /// test expects to be stored as parent_dept 0.
    /// </summary>
    private static Dictionary<string, string> EditForm(string name, string no, string parent, string manager = "") => new()
    {
        ["strDeptName"] = name, ["strDeptNo"] = no, ["hidparentdept"] = parent, ["ManagerId"] = manager, ["ManagerName"] = "",
        ["LeaderId"] = "", ["LeaderName"] = "", ["strTelNo"] = "555-0101", ["strDeptFunc"] = "Sells"
    };

    [Fact]
    public async Task New_department_is_saved_and_shown_nested_in_the_tree()
    {
        HttpClient client = await Admin("10.11.1.1");
        string parent = Unique("Sales"), child = Unique("East");
        HttpResponseMessage response = await Post(client, "/system/dept/new", "/system/dept/new", new()
        {
            ["strDeptNo"] = Unique("S"), ["strDeptName"] = parent, ["strParentDept"] = "1", ["ManagerId"] = "1", ["LeaderId"] = "",
            ["strTelNo"] = "555-0100", ["strDeptFunc"] = "Sells"
        });
        Assert.Contains("AddSuccessfully", await AppFixture.Text(response));
        // Finds the new department by its name together with the parent, manager and phone it was
        // posted with, so getting an id also proves those fields were saved.
        int parentId = (int)Scalar($"SELECT dept_id FROM org_department WHERE dept_name = '{parent}' AND parent_dept = 1 AND manager = '1' AND tel_no = '555-0100'");

        await Post(client, "/system/dept/new", "/system/dept/new", new() { ["strDeptName"] = child, ["strParentDept"] = parentId.ToString() });
        Assert.Equal(parentId, (int)Scalar($"SELECT parent_dept FROM org_department WHERE dept_name = '{child}'"));

        string tree = await AppFixture.Text(await client.GetAsync("/system/dept"));
        // (?s) lets .* cross lines, so the child's name only has to appear somewhere after the
        // parent's {id}div container.
        Assert.Matches($"(?s){parent}</span>.*<div id=\"{parentId}div\"[^>]*><script.*{child}</span>", tree);
        // The parent is offered as a choice on the new-department form, shown with a "__" prefix.
        Assert.Contains($"<option value=\"{parentId}\">__{parent}</option>", await client.GetStringAsync("/system/dept/new"));
    }

    [Fact]
    public async Task Editing_a_department_updates_it_and_top_level_is_stored_as_root()
    {
        HttpClient client = await Admin("10.11.1.2");
        int id = NewDept(Unique("Ops"), 1);
        string name = Unique("Operations"), no = Unique("O");
        string page = "/system/dept/edit?dept_id=" + id;
        // Posting parent -1 with manager 1 must move the department to the top level.
        HttpResponseMessage response = await Post(client, page, page, EditForm(name, no, "-1", "1"));
        Assert.Contains("ModifySuccessfully", await AppFixture.Text(response));
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_department WHERE dept_id = {id} AND dept_name = '{name}' AND dept_no = '{no}' AND parent_dept = 0 AND manager = '1' AND tel_no = '555-0101' AND dept_func = 'Sells'"));

        // A top-level department opens with the top entry selected and its manager's name filled in.
        string form = await AppFixture.Text(await client.GetAsync(page));
        // Reopening the form selects the -1 entry and fills in the name of user 1 as manager.
        Assert.Contains("<option value=\"-1\" selected=\"selected\">+TopDepartment</option>", form);
        Assert.Contains("name=\"ManagerName\" value=\"Administrator\"", form);
        Assert.Matches($"<span id=\"\\*1{id}\">{name}</span>", await client.GetStringAsync("/system/dept"));

        // Saving it with a sub-department that has its own sub-department sends the tree with an expand icon.
        int child = NewDept(Unique("Mid"), id);
        NewDept(Unique("Leaf"), child);
        string saved = await AppFixture.Text(await Post(client, page, page, EditForm(name, no, "-1", "1")));
        // The save response replaces the department's container in the parent frame and wires
        // ShowDepartment onto the middle level.
        Assert.Contains($"parent.document.getElementById('{id}div').innerHTML", saved);
        Assert.Contains($"ShowDepartment({child},this);", saved);
    }

    [Fact]
    public async Task Deleting_a_department_removes_it_and_marks_its_users_as_left()
    {
        HttpClient client = await Admin("10.11.1.3");
        string name = Unique("Temp");
        int id = NewDept(name, 1);
        string user = Unique("u");
        app.Sql($"INSERT INTO org_user (user_id, user_name, dept_id) VALUES ('{user}', 'Temp User', {id})");
        Assert.Contains(name, await client.GetStringAsync("/system/dept"));

        string url = "/system/dept/delete?dept_id=" + id, clerk = Unique("c");
        // A non-admin user whose password is stored through Sm3Hash; the test then signs in with
        // the plain password.
        app.Sql($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{clerk}', 'Clerk', '{Belsalia.FlowCore.WebCryptoHash.Sm3Hash("Start@123")}', 1)");
        HttpClient other = app.NewClient("10.11.1.4");
        await AppFixture.SignIn(other, clerk, "Start@123");
        // The admin only loads the delete page here; the department must survive both this GET and
        // the clerk's post.
        await client.GetAsync(url);
        await Post(other, url, url, new());
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_department WHERE dept_id = {id}"));
        // Only the admin's post removes the department, and the user left in it gets user_status
        // 1.
        Assert.Equal(HttpStatusCode.OK, (await Post(client, url, url, new())).StatusCode);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_department WHERE dept_id = {id}"));
        Assert.Equal(1, Scalar($"SELECT user_status FROM org_user WHERE user_id = '{user}'"));
        Assert.DoesNotContain(name, await client.GetStringAsync("/system/dept"));
    }

    [Theory]
    [InlineData("new", true)]
    [InlineData("new", false)]
    [InlineData("edit", true)]
    [InlineData("edit", false)]
    public async Task Department_name_or_code_of_another_department_is_refused(string page, bool sameName)
    {
        HttpClient client = await Admin("10.11.2.1");
        string takenName = Unique("Taken"), takenNo = Unique("T");
        NewDept(takenName, 1, takenNo);
        // Exactly one of name and code clashes: sameName reuses the taken name with a fresh code,
        // otherwise a fresh name is paired with the taken code; the edit case tries the clash on a
        // separate department.
        string name = sameName ? takenName : Unique("Free"), no = sameName ? Unique("F") : takenNo;
        string edit = "/system/dept/edit?dept_id=" + NewDept(Unique("Mine"), 1);
        HttpResponseMessage response = page == "new"
            ? await Post(client, "/system/dept/new", "/system/dept/new", new() { ["strDeptName"] = name, ["strDeptNo"] = no, ["strParentDept"] = "1" })
            : await Post(client, edit, edit, EditForm(name, no, "1"));
        Assert.Contains("DepartmentNameorCodeAlreadyExists", await AppFixture.Text(response));
        // A count of 1 means only the original row matches, so neither a new row nor a renamed one
        // was written.
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_department WHERE dept_name = '{name}' OR dept_no = '{no}'"));
    }

    [Fact]
    public async Task Department_with_users_cannot_be_modified()
    {
        HttpClient client = await Admin("10.11.2.2");
        string name = Unique("Staffed");
        int id = NewDept(name, 1);
        app.Sql($"INSERT INTO org_user (user_id, user_name, dept_id) VALUES ('{Unique("u")}', 'Staff', {id})");
        string page = "/system/dept/edit?dept_id=" + id;
        // A department that has users is refused, even for a plain rename with an empty code.
        HttpResponseMessage response = await Post(client, page, page, EditForm(Unique("Renamed"), "", "1"));
        Assert.Contains("DepartmentHaveUserCannotModify", await AppFixture.Text(response));
        Assert.Equal(name, Scalar($"SELECT dept_name FROM org_department WHERE dept_id = {id}"));
    }

    [Fact]
    public async Task Menu_function_is_added_updated_and_deleted()
    {
        HttpClient client = await Admin("10.11.3.1");
        string name = Unique("Func"), renamed = Unique("Renamed");
        int menu = NewMenu();
        Dictionary<string, string> form = new()
        {
            ["intFuncId"] = "0", ["strFuncMenuId"] = menu.ToString(), ["strFuncName"] = name, ["strFuncCode"] = "f_code", ["strFuncUrl"] = "/f/url", ["IsNewTarget"] = "true"
        };
        // intFuncId 0 marks a new function; the query below also expects available_in_mobile to be
        // set, although the form does not send it.
        Assert.Equal(HttpStatusCode.OK, (await Post(client, "/system/menu", "/system/menu?handler=AddFunc", form)).StatusCode);
        int id = (int)Scalar($"SELECT func_id FROM org_function WHERE func_name = '{name}' AND menu_id = {menu} AND func_code = 'f_code' AND func_url = '/f/url' AND new_target AND available_in_mobile");
        Assert.Contains($"{name}</td><td>f_code</td><td>/f/url", await client.GetStringAsync("/system/menu/func_list?menu_id=" + menu));
        Assert.Contains(name, await client.GetStringAsync("/system/menu"));

        form["intFuncId"] = id.ToString();
        form["strFuncName"] = renamed;
        form["IsNewTarget"] = "false";
        await Post(client, "/system/menu", "/system/menu?handler=UpdateFunc", form);
        Assert.Equal(1L, Scalar($"SELECT count(*) FROM org_function WHERE func_id = {id} AND func_name = '{renamed}' AND NOT new_target"));
        Assert.Contains(renamed, await client.GetStringAsync("/system/menu?handler=SelectFunc&intFuncId=" + id));

        // Delete answers 204 No Content and removes the row.
        Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("/system/menu?handler=DeleteFunc&intFuncId=" + id)).StatusCode);
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_function WHERE func_id = {id}"));
        Assert.DoesNotContain(renamed, await client.GetStringAsync("/system/menu/func_list?menu_id=" + menu));
    }

    [Fact]
    public async Task Adding_a_function_the_menu_already_has_is_refused()
    {
        HttpClient client = await Admin("10.11.3.2");
        int menu = NewMenu();
        int id = (int)Scalar($"INSERT INTO org_function (menu_id, func_name) VALUES ({menu}, 'Existing') RETURNING func_id");
        string copy = Unique("Copy");
        HttpResponseMessage response = await Post(client, "/system/menu", "/system/menu?handler=AddFunc", new()
        {
            ["intFuncId"] = id.ToString(), ["strFuncMenuId"] = menu.ToString(), ["strFuncName"] = copy, ["IsNewTarget"] = "true"
        });
        // Reusing the id of a function the menu already has is refused even under a new name; the
        // body is a JSON-encoded string, hence the quotes.
        Assert.Equal("\"Menu Function Already Exists\"", await response.Content.ReadAsStringAsync());
        Assert.Equal(0L, Scalar($"SELECT count(*) FROM org_function WHERE func_name = '{copy}'"));
    }

    [Fact]
    public async Task Log_shows_a_user_s_failed_and_successful_sign_in()
    {
        string user = Unique("log");
        // The user is created directly with a stored password value in department 1; its serial id
        // is what the log page filters on.
        int id = (int)Scalar($"INSERT INTO org_user (user_id, user_name, password, dept_id) VALUES ('{user}', 'Log User', 'xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=', 1) RETURNING id");
        HttpClient client = app.NewClient("10.11.4.1");
        // One wrong attempt stays under the retry limit of three set by the fixture, so the next
        // sign-in still succeeds.
        await AppFixture.SignIn(client, user, "wrong");
        await AppFixture.SignIn(client, user, AppFixture.AdminPassword);

        HttpClient admin = await Admin("10.11.4.2");
        string log = await AppFixture.Text(await admin.GetAsync("/system/log?loginid=" + id));
        Assert.Contains("<p id=\"total\">2</p>", log);
        Assert.Matches($"(?s)LoginSuccess</td><td>{user}</td><td>Log User</td><td>10.11.4.1</td><td>\\[ApplicationLogin\\].*LoginFailed</td><td>{user}</td>", log);
        Assert.Contains($"LoginSuccess</td><td>{user}</td>", await admin.GetStringAsync("/system/log"));

        HttpResponseMessage query = await Post(admin, "/system/log/query", "/system/log/query", new() { ["strLogType"] = "101", ["ToId"] = user });
        string found = await AppFixture.Text(query);
        Assert.Contains("<p id=\"total\">2</p>", found);
        Assert.Equal(2, Regex.Matches(found, $"<td>{user}</td>").Count);

        string byIp = await AppFixture.Text(await Post(admin, "/system/log/query", "/system/log/query", new() { ["strLogType"] = "101", ["strIp"] = "10.11.4.1" }));
        Assert.Equal(2, Regex.Matches(byIp, $"<td>{user}</td>").Count);
        HttpResponseMessage both = await Post(admin, "/system/log/query", "/system/log/query", new() { ["strLogType"] = "101", ["ToId"] = user, ["strIp"] = "10.11.4.2" });
        Assert.Contains("<p id=\"total\">0</p>", await AppFixture.Text(both));
    }
}
