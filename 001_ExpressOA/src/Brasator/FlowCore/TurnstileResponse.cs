using System;
using System.Collections.Generic;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Shape of a Turnstile verification reply. The lower-case property names follow the JSON field
    /// names. challenge_ts is a non-nullable DateTime, so a missing timestamp reads as
    /// DateTime.MinValue.
    /// </summary>
    public class TurnstileResponse
    {
        /// <summary>
        /// success表示客户端响应是否有效。如果是,则返回true;如果客户端响应无效或在校验过程中发生任何错误,则返回false。
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// challenge_ts是挑战完成的时间戳(注意:ISO格式)。
        /// </summary>
        public DateTime challenge_ts { get; set; }
        /// <summary>
        /// hostname是用户成功解决CAPTCHA的站点的主机名。
        /// </summary>
        public string? hostname { get; set; }
        /// <summary>
        /// 如果success是false,这个字段可能包含一个错误代码数组。
        /// </summary>
        public List<object>? errorcodes { get; set; }
        /// <summary>
        /// action是在客户端响应中发送的动作(可选)。在渲染小部件时作为可选参数传递。
        /// </summary>
        public string? action { get; set; }
        /// <summary>
        /// cdata是客户端响应中发送的数据(可选)。在渲染widget时作为可选参数传入
        /// </summary>
        public string? cdata { get; set; }
    }
}
