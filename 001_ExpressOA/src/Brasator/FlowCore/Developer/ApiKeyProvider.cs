/*
 * Maps a v1 API key to an active user's org_user.id by hashing the key and looking the hash up in
 * org_api_key. Whenever v1 is switched off the answer is 0.
 */
using System.Security.Cryptography;
using System.Text;
using Brasator.FlowCore.Data;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// v1 接口密钥：表 org_api_key 中每个密钥（存 SHA-256 的小写十六进制）属于一位用户；
    /// OpenWebAPI 的 V1Enable/V1ForceClose 关闭 v1 时一概不认
    /// </summary>
    public class ApiKeyProvider : IApiKeyProvider
    {
        public static string Hash(string apiKey)
        {
            // Null is hashed as "". The result is 64 lowercase hex characters, the same form as
            // the stored hash.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(apiKey ?? ""))).ToLowerInvariant();
        }

        public long GetUserIdForKey(string apiKey)
        {
            OpenWebAPI openWebAPI = new OpenWebAPI();
            if (string.IsNullOrEmpty(apiKey) || !openWebAPI.V1Enable || openWebAPI.V1ForceClose)
                return 0;
            object userId = SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT u.id FROM org_api_key k JOIN org_user u ON u.id = k.user_id WHERE k.api_key_hash = @hash AND k.enabled AND u.user_status = 0",
                new Microsoft.Data.SqlClient.SqlParameter("@hash", Hash(apiKey)));
            // No row (an unknown key, a disabled key or an inactive user) gives 0, which callers
            // read as "not authorized".
            return userId == null || userId == DBNull.Value ? 0 : Convert.ToInt64(userId);
        }
    }
}
