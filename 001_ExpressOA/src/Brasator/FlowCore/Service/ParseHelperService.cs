/*
 * Parses comma-separated id lists into distinct integers.
 */
namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 解析
    /// </summary>
    public static class ParseHelperService
    {
        /// <summary>
        /// 逗号分隔的编号列表（每项一个列表）合并为整数，跳过不是整数的项
        /// </summary>
        public static IEnumerable<int> ParseEnumerable1Int(IQueryable<string> lists)
        {
            // AsEnumerable pulls the strings to the client first; ["3, 5", null, "5,x,7"] gives 3,
            // 5, 7, skipping null, empty and non-numeric items.
            return lists.AsEnumerable().SelectMany(list => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Select(item => int.TryParse(item, out int id) ? id : (int?)null).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
        }
    }
}
