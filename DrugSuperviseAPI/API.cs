/*
 * Defines fixed numeric codes for enterprise categories and for stock-movement bill types, and
 * binds two native functions that encrypt and decrypt byte buffers. Every enum member has an
 * explicit value, so its code does not depend on declaration order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DrugSuperviseAPI
{
    /// <summary>
    /// Values run from 1 to 6; casting any other integer gives an unnamed value, not an error.
    /// </summary>
    public enum EntType
    {
        生产企业 = 1,
        批发企业 = 2,
        零售企业 = 3,
        特殊用户 = 4,
        物流企业 = 5,
        使用单位 = 6
    }

    /// <summary>
    /// Inbound codes are 1xx and outbound 2xx; the last group mixes 3xx codes with 209.
    /// </summary>
    public enum BillType
    {
        //出库类型
        RemnantStoreOut = 210, //零货扫码
        SalesWareHouseOut = 201,//销售出库
        ReturnWareHouseOut = 202,//退货出库
        AllocateWareHouseOut = 203,//调拨出库
        ReworkWareHouseOut = 204,//返工出库
        DestoryWareHouseOut = 205,//销毁出库
        CheckWareHouseOut = 206,//监督抽检出库
        DirectAllocateWareHouseOut = 207, //直调出库单
        ProduceWareHouseOut = 208, //生产消耗出库


        //入库类型
        PurchaseWareHouseIn = 102, //采购入库
        ReturnWareHouseIn = 103, //退货入库
        ProduceWareHouseIn = 101,//生产入库
        AllocateWareHouseIn = 104, //调拨入库
        RemnantStoreIn = 106, //零货归仓入库


        ConsumeWareHouseOut = 320, //医疗卫生机构用药消耗
        VaccineWareHouseOut = 322, //疫苗预防接种消耗
        ReceiveHouseOut = 323, //领用出库
        CodeCheckOut = 324, //医保盘点出库
        RetailWareHouseOut = 321, //医疗机构药品零售记录单
        WholesaleWareHouseOut = 209, //医疗机构药械销售

    }


    internal static class Unmanaged
    {
        /// <summary>
        /// The Cdecl convention must match the native export. sLen is passed by reference, so the
        /// native side can read and update it.
        /// </summary>
        [DllImport("Cipher.dll", EntryPoint = "Encrypt", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Encrypt(byte[] sSrc, byte[] sKey, byte[] sEncrypt, ref int sLen);

        /// <summary>
        /// Same signature as Encrypt; the caller supplies the sDecrypt array the result is written
        /// into.
        /// </summary>
        [DllImport("Cipher.dll", EntryPoint = "Decrypt", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Decrypt(byte[] sSrc, byte[] sKey, byte[] sDecrypt, ref int sLen);

    }
}
