/*
 * Offers user-record reads and writes as static methods, each one a single call into
 * EBase.Dao.Org.UserDao with the arguments unchanged and its result, if any, returned as is.
 * Queries hand back DataTables rather than typed objects, while Insert, Update and the narrower
 * update methods take a UserData or separate values. No checks, caching or transactions happen
 * here, so every rule on inputs and results belongs to the called layer.
 */
using System.Data;
using EBase;

namespace Brasator.FlowCore.Data
{
    public class UserDao
    {
        /// <summary>
        /// Forwards to GetAll, not to a method named SelectAll, in the lower layer.
        /// </summary>
        public static DataTable SelectAll()
        {
            return EBase.Dao.Org.UserDao.GetAll();
        }

        public static DataTable SelectBaseAll()
        {
            return EBase.Dao.Org.UserDao.SelectBaseAll();
        }

        public static DataTable SelectByUserId(string userId)
        {
            return EBase.Dao.Org.UserDao.SelectByUserId(userId);
        }

        public static DataTable SelectDepartedByUserId(string userId)
        {
            return EBase.Dao.Org.UserDao.SelectDepartedByUserId(userId);
        }

        public static DataTable SelectByDeptId(int deptId)
        {
            return EBase.Dao.Org.UserDao.SelectByDeptId(deptId);
        }

        public static DataTable SelectBaseByDeptId(int deptId)
        {
            return EBase.Dao.Org.UserDao.SelectBaseByDeptId(deptId);
        }

        public static void Insert(UserData data)
        {
            EBase.Dao.Org.UserDao.Insert(data);
        }

        public static void Update(UserData data)
        {
            EBase.Dao.Org.UserDao.Update(data);
        }

        public static void UpdatePersonal(UserData data)
        {
            EBase.Dao.Org.UserDao.UpdatePersonal(data);
        }

        public static void UpdateIM(UserData data)
        {
            EBase.Dao.Org.UserDao.UpdateIM(data);
        }

        /// <summary>
        /// The four values are passed positionally in this order, so the callee's parameter order
        /// must match.
        /// </summary>
        public static void UpdatePersonal2(string userId, string theme, string defaultMenu, bool isNotificationAutoPop)
        {
            EBase.Dao.Org.UserDao.UpdatePersonal2(userId, theme, defaultMenu, isNotificationAutoPop);
        }

        /// <summary>
        /// The string goes through untouched, and no hashing or salting is done in this wrapper.
        /// SetPassword and AdminSetPassword differ only in which lower method they reach.
        /// </summary>
        public static void SetPassword(string userId, string strPasswordHash)
        {
            EBase.Dao.Org.UserDao.SetPassword(userId, strPasswordHash);
        }

        public static void AdminSetPassword(string userId, string strPasswordHash)
        {
            EBase.Dao.Org.UserDao.AdminSetPassword(userId, strPasswordHash);
        }

		/// <summary>
		/// The bool comes straight from the lower layer, which alone decides what true and false
		/// mean. The same holds for ChangeSecureMobile and IsExists.
		/// </summary>
		public static bool BindSecureMobile(string userId, string secureMobile)
        {
			return EBase.Dao.Org.UserDao.BindSecureMobile(userId, secureMobile);
        }

        public static bool ChangeSecureMobile(string userId, string oldSecureMobile, string newSecureMobile)
        {
            return EBase.Dao.Org.UserDao.ChangeSecureMobile(userId, oldSecureMobile, newSecureMobile);
        }

        public static void ClearSecureMobile(string userId)
        {
            EBase.Dao.Org.UserDao.ClearSecureMobile(userId);
        }
  
        public static bool IsExists(string userId)
        {
            return EBase.Dao.Org.UserDao.IsExists(userId);           
        }

        /// <summary>
        /// TotalNumber and TotalNumberDeparted each return an int count from the lower layer with
        /// no caching, so repeated calls go back to it each time.
        /// </summary>
        public static int TotalNumber()
        {
            return EBase.Dao.Org.UserDao.TotalNumber();
        }

        public static int TotalNumberDeparted()
        {
            return EBase.Dao.Org.UserDao.TotalNumberDeparted();
        }

        public static string GetPhotoAvatar(string userId)
        {
            return EBase.Dao.Org.UserDao.GetPhotoAvatar(userId);
        }

        public static void UpdateCulture(string userId, string language)

        {
            EBase.Dao.Org.UserDao.UpdateCulture(userId, language);
        }

        public static void UpdatePhotoAvatar(string userId, string photoAvatar)
        {
            EBase.Dao.Org.UserDao.UpdatePhotoAvatar(userId, photoAvatar);
        }

        public static void DeletePhotoAvatar(string userId)
        {
            EBase.Dao.Org.UserDao.DeletePhotoAvatar(userId);
        }

        public static void SetESignConfig(string userId, string strESignColor, string strESignTipSize)
        {
            EBase.Dao.Org.UserDao.SetESignConfig(userId, strESignColor, strESignTipSize);
        }

        public static void Delete(string userId)
        {
            EBase.Dao.Org.UserDao.Delete(userId);
        }
    }
}
