/*
 * Declares the native entry points of PiatsInterface.dll for key handling, encryption and HTTP
 * requests to the platform. Functions that fill caller buffers take a byte array plus a ref length
 * for the bytes written; HttpRequestAct and HttpRequestByIp instead return a native buffer that
 * must be read and then released with FreeMem. The class is internal, so only this assembly calls
 * these routines.
 */
using System;
using System.Runtime.InteropServices;
namespace DrugSuperviseAPI
{
    class PiatsInterface
    {
        [DllImport("PiatsInterface.dll")]
        public static extern int Init(byte[] bKeyPassword, byte[] bUKeyPassword, byte[] bUKeyCode, ref Int32 iUKeyCodeLen,
            byte[] bSKeyCode, ref Int32 iSKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int GetUkeyNo(byte[] bUKeyPassword, byte[] bUKeyCode,
            ref Int32 iUKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int InitUkey(byte[] bInData, byte[] bKeyCode,
            ref Int32 iKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int InitSkey(byte[] bInData, byte[] bKeyCode,
            ref Int32 iKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int Encrypt(byte[] bSData, byte[] bKey, byte[] bRData,
            ref Int32 iRDataLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int Decrypt(byte[] bSData, byte[] bKey, byte[] bRData,
            ref Int32 iRDataLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int HttpRequest(byte[] ipAddr, int port, byte[] url, byte[] inJsonStr,
            byte[] apiName, byte[] outJsonStr, ref Int32 outJsonLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int Close();

        [DllImport("PiatsInterface.dll")]
        public static extern int GetLastError();

        /// <summary>
        /// Releases a buffer returned by HttpRequestAct or HttpRequestByIp; call it only after the
        /// text has been copied out.
        /// </summary>
        [DllImport("PiatsInterface.dll")]
        public static extern int FreeMem(IntPtr p);

        [DllImport("PiatsInterface.dll")]
        public static extern IntPtr HttpRequestAct(byte[] ipAddr, int port, byte[] url, byte[] inJsonStr,
            byte[] apiName);

        /// <summary>
        /// Same as HttpRequestAct plus a token argument; BillInterface.DoAction passes the cached
        /// token here.
        /// </summary>
        [DllImport("PiatsInterface.dll")]
        public static extern IntPtr HttpRequestByIp(byte[] ipAddr, int port, byte[] url, byte[] inJsonStr,
            byte[] apiName, byte[] tokenID);
    }
}
