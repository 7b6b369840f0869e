using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;

namespace Brasator.FlowCore;

public class LoginRetryLimit
{
    private readonly IConfiguration configuration;

    /// <summary>
    /// 失败记录：键为 IP 或 IP|UserID，值为失败时间
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentQueue<DateTime>> failures = new();

    /// <summary>
    /// 由设置节（Enable、LimitByIp、LimitByIpWithUserId、Period、Times）读取
    /// </summary>
    public LoginRetryLimit(IConfiguration configuration)
    {
        this.configuration = configuration;
        // Each setting falls back to its property initializer when absent, so Period and Times
        // default to 0.
        Enable = configuration.GetValue("Enable", Enable);
        LimitByIp = configuration.GetValue("LimitByIp", LimitByIp);
        // The user-keyed limit is off whenever LimitByIp is off, whatever its own setting says.
        LimitByIpWithUserId = LimitByIp && configuration.GetValue("LimitByIpWithUserId", LimitByIpWithUserId);
        Period = configuration.GetValue("Period", Period);
        Times = configuration.GetValue("Times", Times);
    }
    
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enable { get; } = true;
    
    /// <summary>
    /// 是否需要 IP 限制, 如果启用，则需要限制IP
    /// </summary>
    public bool LimitByIp { get; } = true;

    /// <summary>
    /// 是否启用需要带UserID启用限制(表示达到Pwd错误次数时, 同时锁定这个IP, 和UserID). 要求 LimitByIp 开启
    /// </summary>
    public bool LimitByIpWithUserId { get; } = true;
    
    /// <summary>
    /// 时间段, 单位: 分钟
    /// </summary>
    public int Period { get; } = 0;
    
    /// <summary>
    /// 错误次数
    /// </summary>
    public int Times { get; } = 0;

    /// <summary>
    /// 检查是否允许重试登录 
    /// </summary>
    /// <param name="byIp"></param>
    /// <param name="userId"></param>
    /// <returns>是否允许,  为 false 时, 表示不能登录了</returns>
    public bool CheckRetry(string byIp, string userId)
    {
        // Times of 0 or less turns the check off. Example: with Times 3 and Period 5, login is
        // refused after three failures within five minutes.
        return !Enable || !LimitByIpWithUserId || Times <= 0 || CountRetry(byIp + "|" + userId) < Times;
    }
    
    /// <summary>
    /// 检查 Ip 是否允许 登录
    /// </summary>
    /// <param name="byIp"></param>
    /// <returns>是否允许,  为 false 时, 表示不能登录了</returns>
    public bool CheckRetryByIp(string byIp)
    {
        return !Enable || !LimitByIp || Times <= 0 || CountRetry(byIp) < Times;
    }

    /// <summary>
    /// 记录一次失败的登录
    /// </summary>
    public void AddRetry(string byIp, string userId)
    {
        failures.GetOrAdd(byIp, _ => new ConcurrentQueue<DateTime>()).Enqueue(DateTime.UtcNow);
        if (LimitByIpWithUserId)
        {
            // This uses the same "IP|UserID" key format that CheckRetry reads.
            failures.GetOrAdd(byIp + "|" + userId, _ => new ConcurrentQueue<DateTime>()).Enqueue(DateTime.UtcNow);
        }
    }

    /// <summary>
    /// 时间段内的失败次数，过期记录随之移除
    /// </summary>
    private int CountRetry(string key)
    {
        if (!failures.TryGetValue(key, out var queue))
        {
            return 0;
        }
        DateTime from = DateTime.UtcNow.AddMinutes(-Period);
        // Times are enqueued in order, so expired entries sit at the head, and pruning stops at
        // the first entry still inside the window.
        while (queue.TryPeek(out DateTime time) && time < from)
        {
            queue.TryDequeue(out _);
        }
        return queue.Count;
    }
}
