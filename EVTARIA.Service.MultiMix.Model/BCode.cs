/*
 * Wraps one barcode string; QF_Upload sends a list of these with its bill.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    public class BCode
    {
       public  string Barcode { get; set; }
    }
}
