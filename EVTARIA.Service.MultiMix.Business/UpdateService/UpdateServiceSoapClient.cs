/*
 * Declares a WCF contract for two update-service operations and a client that forwards each call
 * unchanged through its channel. The parameterless constructor the client inherits looks up its
 * endpoint in configuration by the contract's ConfigurationName.
 */
using System.ServiceModel;

namespace EVTARIA.Service.MultiMix.Business.UpdateService
{
    /// <summary>
    /// 升级服务 SOAP 契约
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "UpdateService.UpdateServiceSoap")]
    public interface UpdateServiceSoap
    {
        /// <summary>
        /// Each Action string is sent as the SOAP action and must be one the service recognises.
        /// Both operations return nothing, yet they are still request-reply, so a call waits for
        /// the service's answer.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/SaveCertificateRelation")]
        void SaveCertificateRelation(string ZxUCerNo, string ZxSCerNo);

        [OperationContract(Action = "http://tempuri.org/ClearUkeyNoDownInfo")]
        void ClearUkeyNoDownInfo(string ZxUCerNo);
    }

    /// <summary>
    /// 升级服务 SOAP 客户端，终结点取自配置文件 system.serviceModel/client
    /// </summary>
    public class UpdateServiceSoapClient : ClientBase<UpdateServiceSoap>, UpdateServiceSoap
    {
        public void SaveCertificateRelation(string ZxUCerNo, string ZxSCerNo)
        {
            Channel.SaveCertificateRelation(ZxUCerNo, ZxSCerNo);
        }

        public void ClearUkeyNoDownInfo(string ZxUCerNo)
        {
            Channel.ClearUkeyNoDownInfo(ZxUCerNo);
        }
    }
}
