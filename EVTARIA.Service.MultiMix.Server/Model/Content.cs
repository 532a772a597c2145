namespace EVTARIA.Service.MultiMix.Server.Model
{
    public class Content
    {
        public int retCode { get; set; }

        public string retDetail { get; set; }

        //
        // 摘要:
        //     返回数据内容
        public string retMessage { get; set; }

        public string retObj { get; set; }
    }
}
