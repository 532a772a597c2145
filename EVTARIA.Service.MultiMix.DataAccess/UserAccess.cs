/*
 * Reads and updates user settings in the Definition table through one lazily created shared
 * instance. GetUserDefinition copies Ukey and ServerPort from the first row, and
 * UpdateUserPassWord rewrites Ukey.
 */
using System.Data;
using System.Data.SQLite;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;
using EVTARIA.Service.MultiMix.Model;


namespace EVTARIA.Service.MultiMix.DataAccess
{
    /// <summary>
    /// 用户密码设置
    /// </summary>
    public class UserAccess
    {
        #region 单例模式

        private UserAccess() { }

        private static object _lockObj = new object();
        private static UserAccess _instance = null;

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from each creating one.
        /// </summary>
        public static UserAccess Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new UserAccess();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// 获取用户设置
        /// </summary>
        /// <returns></returns>
        public Definition GetUserDefinition()
        {
            string sql = "SELECT * FROM Definition";

            DataTable dt = SqliteHelper.ExecuteDataTable(sql);
            // Both a null table and an empty one give a Definition with default fields rather than
            // null.
            if (dt == null)
            {
                return new Definition();
            }
            if (dt.Rows.Count > 0)
            {
                Definition user = new Definition();

                user.Ukey = dt.Rows[0]["Ukey"].ToString();

                user.ServerPort = dt.Rows[0]["ServerPort"].ToString();

                return user;
            }
            else
            {
                return new Definition();
            }
        }

        /// <summary>
        /// 修改用户udus 密钥
        /// </summary>
        /// <param name="ukey"></param>
        /// <returns></returns>
        public bool UpdateUserPassWord(string ukey)
        {
            // With no WHERE clause, every row of Definition receives the new key. The result is
            // false when the table has no rows, because nothing is inserted.
            string sql = "Update Definition set Ukey=@ukey";

            int num = SqliteHelper.ExecuteNonQuery(sql, new SQLiteParameter("@ukey", ukey ?? string.Empty));

            if (num > 0)
            {
                return true;
            }
            
            return false;
        }
    }
}
