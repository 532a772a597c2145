/*
 * Opens the server key through its own InitSkey import and returns the serial and message strings.
 * Unlike UKEYInterface it ignores retType and keyType and decodes the output buffers without a
 * copy; it stores nothing, so BillInterface.sKey is unaffected.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DrugSuperviseAPI
{
    public class SKEYInterface : IKey
    {

        [DllImport("PiatsInterface.dll")]
        public static extern int InitSkey(byte[] bInData, byte[] bKeyCode,
            ref Int32 iKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        public int Init(int retType, string keyType, string keyPassword, ref string bSKeyCodeStr, ref string errorInfo)
        {
            byte[] bKeyPassword = Encoding.UTF8.GetBytes(keyPassword);

            byte[] bKeyCode = new byte[1024];
            byte[] bErrorInfo = new byte[1024];

            Int32 iKeyCodeLen = 0;
            Int32 iErrorInfoLen = 0;

            int ret = InitSkey(bKeyPassword, bKeyCode, ref iKeyCodeLen, bErrorInfo, ref iErrorInfoLen);

            // Decodes iKeyCodeLen bytes directly, so a reported length larger than 1024 throws
            // ArgumentOutOfRangeException.
            bSKeyCodeStr = Encoding.UTF8.GetString(bKeyCode, 0, iKeyCodeLen);
            errorInfo = Encoding.UTF8.GetString(bErrorInfo, 0, iErrorInfoLen);
            return ret;
        }
    }
}
