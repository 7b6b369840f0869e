/*
 * Inserts one electronic signature row inside the caller's transaction and records its ids on that
 * transaction.
 */
using ExpressFlow.Shared.Objects;
using Microsoft.Extensions.Primitives;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 签章表（org_flow_sign）的写入
    /// </summary>
    public static class DBUpdateApproveTable
    {
        /// <summary>
        /// 签章记入流程：签章人在该流程中最后的步骤，签章图片、控件、序列号与哈希；返回签章编号
        /// </summary>
        public static int RecruitData(BMETrans trans, long runId, StringValues serialNumber, string itemId, IESignDTO eSignDTO)
        {
            string strUserId = eSignDTO.Signer.Id.ToString();
            // prcs_id is the highest step the signer holds in this run, or NULL when there is
            // none. RETURNING sign_id lets Scalar yield the new id.
            int intSignId = Convert.ToInt32(trans.Scalar(
                "INSERT INTO org_flow_sign (run_id, prcs_id, user_id, sign_type, sign_data, item_id, serial_number, sha_hash, sm3_hash, addition)"
                + " VALUES (@run_id, (SELECT max(prcs_id) FROM org_flow_run_prcs WHERE run_id = @run_id AND user_id = @user_id), @user_id, 'esign',"
                + " @sign_data, @item_id, @serial_number, @sha_hash, @sm3_hash, @addition) RETURNING sign_id",
                ("run_id", runId), ("user_id", strUserId), ("sign_data", eSignDTO.ImageData), ("item_id", itemId),
                ("serial_number", serialNumber.ToString()), ("sha_hash", eSignDTO.ShaHash), ("sm3_hash", eSignDTO.SM3Hash), ("addition", eSignDTO.Addition)));
            // These values are kept on the transaction for its later steps; the row is visible to
            // others only after Commit.
            trans.RunId = runId;
            trans.SignId = intSignId;
            return intSignId;
        }
    }
}
