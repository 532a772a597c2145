/*
 * Passes the stored user settings up from the data-access singleton. Server startup reads its
 * listening port from them.
 */
using EVTARIA.Service.MultiMix.DataAccess;
using EVTARIA.Service.MultiMix.Model;

namespace EVTARIA.Service.MultiMix.Business
{
    /// <summary>
    /// 用户设置
    /// </summary>
    public static class UserManager
    {
        /// <summary>
        /// 获取用户设置
        /// </summary>
        public static Definition GetUserDefinition()
        {
            return UserAccess.Instance.GetUserDefinition();
        }
    }
}
