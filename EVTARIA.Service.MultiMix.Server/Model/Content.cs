/*
 * Holds the code, detail, message and payload strings that the service serializes into its JSON
 * replies.
 */
namespace EVTARIA.Service.MultiMix.Server.Model
{
    public class Content
    {
        public int retCode { get; set; }

        public string retDetail { get; set; }

        /// <summary>
        /// 返回数据内容
        /// </summary>
        public string retMessage { get; set; }

        public string retObj { get; set; }
    }
}
