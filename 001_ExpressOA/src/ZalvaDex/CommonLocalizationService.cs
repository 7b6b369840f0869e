/*
 * Resolves display text through one string localizer built for CommonResource. Numeric keys go
 * through NumberLocalization, and Localize tries a group-prefixed key before the plain one.
 * GetMyFormsMnuList maps an access token to a user, that user's role and the role's permitted
 * functions, then groups the functions under menus named through Get. A private disposable scope
 * sets the UI culture while the menus are built, then restores it.
 */
using ZalvaDex.Base.Data;
using ZalvaDex.Base.Extensions;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;

namespace ZalvaDex;

[IgnoreDependency]
public class CommonLocalizationService
{
    private readonly IStringLocalizer localizer;

    public CommonLocalizationService(IStringLocalizerFactory factory)
    {
        // Every lookup in this class goes through this single localizer, so the resources must be
        // found through CommonResource's type.
        localizer = factory.Create(typeof(CommonResource));
    }

    [return: NotNullIfNotNull(nameof(key))]
    public string? Get(string? key)
    {
        // When key.IsNull() holds, the key itself comes back, which keeps the NotNullIfNotNull
        // promise.
        if (key.IsNull()) return key;
        if (key.IsNumber())
        {
            // A numeric key is localized only when NumberLocalization maps it to another key;
            // otherwise the number is returned unchanged.
            if (NumberLocalization.TryGet(key, out var local))
            {
                return localizer.GetString(local);
            }
            else
            {
                return key;
            }
        }
        else
        {
            return localizer.GetString(key);
        }
    }

    /// <summary>
    /// 按分组取文本：先找“分组.键”，没有时按键取
    /// </summary>
    [return: NotNullIfNotNull(nameof(key))]
    public string? Localize(string group, string? key)
    {
        if (key.IsNull()) return key;
        LocalizedString text = localizer.GetString(group + "." + key);
        // Example: group "Form", key "Save" tries "Form.Save" first; if that resource is missing,
        // Get("Save") decides, including its numeric handling.
        return text.ResourceNotFound ? Get(key) : text.Value;
    }

    /// <summary>
    /// 访问令牌（单点登录）所属用户的菜单：每个菜单一项（MenuId、MenuName、Functions），Functions 为该用户角色可用的功能
    /// （MenuId、FuncName、FuncCode、FuncUrl、NewTarget；系统管理员角色可用全部功能），名称按 langCode 本地化；
    /// 令牌无效或用户不在时为 null
    /// </summary>
    public List<Dictionary<string, object>>? GetMyFormsMnuList(string? accessToken, string? langCode)
    {
        string userId = Brasator.FlowCore.Code.Brasator.Code.Common.WEB.WebProcess.GetUserIdByAccessToken(accessToken);
        if (string.IsNullOrEmpty(userId)) return null;
        System.Data.DataTable dtbUser = Brasator.FlowCore.Data.UserDao.SelectByUserId(userId);
        if (dtbUser.Rows.Count == 0) return null;
        // Only the first user row is read, and its role_id must convert to an integer.
        System.Data.DataTable dtbRole = Brasator.FlowCore.Data.UserRoleDao.SelectByRoleId(Convert.ToInt32(dtbUser.Rows[0]["role_id"]));
        // The role is administrator only when a no_delete column exists and holds boolean true;
        // administrators keep every function.
        bool isAdministrator = dtbRole.Rows.Count > 0 && dtbRole.Columns.Contains("no_delete") && dtbRole.Rows[0]["no_delete"] is bool noDelete && noDelete;
        // func_ids is comma-separated, so "3, 5,,7" yields {"3","5","7"}; with no role row the set
        // is empty.
        HashSet<string> funcIds = new HashSet<string>((dtbRole.Rows.Count > 0 ? Convert.ToString(dtbRole.Rows[0]["func_ids"]) ?? "" : "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        var functions = Brasator.FlowCore.Data.SysFunctionDao.SelectAll().Rows.Cast<System.Data.DataRow>()
            .Where(dr => isAdministrator || funcIds.Contains(Convert.ToString(dr["func_id"]) ?? "")).ToList();
        // The scope lasts until the method returns, and ToList below forces every Get call to run
        // under the requested culture.
        using var culture = new CultureScope(langCode);
        return Brasator.FlowCore.Data.SysMenuDao.SelectAll().Rows.Cast<System.Data.DataRow>()
            .Select(menu => new Dictionary<string, object>
            {
                ["MenuId"] = Convert.ToString(menu["menu_id"]) ?? "",
                ["MenuName"] = Get(Convert.ToString(menu["menu_name"])) ?? "",
                ["Functions"] = functions.Where(dr => Convert.ToString(dr["menu_id"]) == Convert.ToString(menu["menu_id"]))
                    .Select(dr => new Dictionary<string, object>
                    {
                        ["MenuId"] = Convert.ToString(dr["menu_id"]) ?? "",
                        ["FuncName"] = Get(Convert.ToString(dr["func_name"])) ?? "",
                        ["FuncCode"] = Convert.ToString(dr["func_code"]) ?? "",
                        ["FuncUrl"] = Convert.ToString(dr["func_url"]) ?? "",
                        ["NewTarget"] = Convert.ToBoolean(dr["new_target"])
                    }).ToList()
            })
            .Where(menu => ((List<Dictionary<string, object>>)menu["Functions"]).Count > 0)
            .ToList();
    }

    /// <summary>
    /// 在一段代码内把当前界面语言设为 langCode（空或无效时不变）
    /// </summary>
    private sealed class CultureScope : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the culture in
        /// effect before any change.
        /// </summary>
        private readonly System.Globalization.CultureInfo previous = System.Globalization.CultureInfo.CurrentUICulture;

        public CultureScope(string? langCode)
        {
            try
            {
                // An unknown code throws CultureNotFoundException, which is swallowed so the
                // culture stays unchanged.
                if (!string.IsNullOrEmpty(langCode)) System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(langCode);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
            }
        }

        public void Dispose()
        {
            System.Globalization.CultureInfo.CurrentUICulture = previous;
        }
    }
}
