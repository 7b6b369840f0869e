/*
 * Reads two attachment-storage system parameters each time an instance is constructed and exposes
 * them as read-only properties. The constructor does not use its HttpContext argument.
 */
using Brasator.FlowCore.Data;

namespace ExpressOA.Pages.flow.list
{
    /// <summary>
    /// 流程附件的存储设定（系统参数）：Storage 为存储方式（STORAGE，缺省 disk 本地磁盘），SaveDesiredDelete 为删除方式
    /// （SAVE_DESIRED_DELETE：空或 0 删除附件行，其他值只标记为已删除；2 时同时保留磁盘上的文件）。
    /// 与 ExpressOA.Base.Sys（静态的系统设定）不同，这里随页面创建，只在本目录的页面中使用
    /// </summary>
    public class Sys
    {
        public Sys(HttpContext httpContext)
        {
            string strStorage = SysParaDao.GetPara("STORAGE");
            // An empty or missing STORAGE value falls back to "disk", and a null
            // SAVE_DESIRED_DELETE becomes an empty string, so neither property is ever null.
            Storage = string.IsNullOrEmpty(strStorage) ? "disk" : strStorage;
            SaveDesiredDelete = SysParaDao.GetPara("SAVE_DESIRED_DELETE") ?? "";
        }

        public string Storage { get; }

        public string SaveDesiredDelete { get; }
    }
}
