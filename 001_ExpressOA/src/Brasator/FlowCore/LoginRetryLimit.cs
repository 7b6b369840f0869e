using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;

namespace Brasator.FlowCore;

public class LoginRetryLimit
{
    private readonly IConfiguration configuration;
    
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
        return true;
    }
    
    /// <summary>
    /// 检查 Ip 是否允许 登录
    /// </summary>
    /// <param name="byIp"></param>
    /// <returns>是否允许,  为 false 时, 表示不能登录了</returns>
    public bool CheckRetryByIp(string byIp)
    {
        return true;
    }
}
