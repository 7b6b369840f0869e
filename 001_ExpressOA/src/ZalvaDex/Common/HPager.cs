using System.Text;

namespace ZalvaDex.Common
{
    /// <summary>
    /// 分页条
    /// </summary>
    public class HPager
    {
        public long TotalCount { get; set; }
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public string PagerUrl { get; set; }
        public string CustomString { get; set; }

        /// <summary>
        /// 各页的链接（PagerUrl 之后接页码）
        /// </summary>
        public override string ToString()
        {
            // CustomString is inserted as raw HTML before the links.
            StringBuilder sb = new StringBuilder("<nav>" + CustomString);
            // One entry per page from 1 to TotalPages; TotalPages 0 gives an empty nav. PagerUrl
            // "list?page=" gives list?page=3.
            for (int i = 1; i <= TotalPages; i++)
                sb.Append(i == CurrentPage ? "<span>" + i + "</span> " : "<a href=\"" + PagerUrl + i + "\">" + i + "</a> ");
            return sb.Append("</nav>").ToString();
        }
    }
}
