/*
 * Contract for short-lived client values keyed by name: write with a lifetime in seconds, read
 * back, and delete.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 客户端的临时变量（按名称保存，带有效秒数）
    /// </summary>
    public interface IVariable
    {
        void SetCookie(string name, string value, int seconds);

        string GetCookie(string name);

        void DelCookie(string name);
    }
}
