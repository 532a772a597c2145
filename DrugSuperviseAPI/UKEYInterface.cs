/*
 * Implements IKey for the user key: retType 0 reads the serial with GetUkeyNo, and retType 1 with
 * keyType 0 opens the key with InitUkey. It stores nothing, so BillInterface.uKey is unaffected.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DrugSuperviseAPI
{
    public class UKEYInterface : IKey
    {
        [DllImport("PiatsInterface.dll")]
        public static extern int GetUkeyNo(byte[] bUKeyPassword, byte[] bUKeyCode,
            ref Int32 iUKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        [DllImport("PiatsInterface.dll")]
        public static extern int InitUkey(byte[] bInData, byte[] bKeyCode,
            ref Int32 iKeyCodeLen, byte[] bErrorInfo, ref Int32 iErrorInfoLen);

        #region byte[]转string，refrence发给方法

        /// <summary>
        /// Trims a native output buffer to the reported length before decoding, as
        /// BillInterface.SubByte does.
        /// </summary>
        private byte[] SubByte(byte[] data, int len)
        {
            byte[] buf = new byte[len];
            System.IO.MemoryStream mem = new System.IO.MemoryStream(data);
            mem.Read(buf, 0, len);
            mem.Dispose();
            return buf;
        }
        #endregion

        public int Init(int retType, string keyType, string keyPassword, ref string bKeyCodeStr, ref string errorInfo)
        {

            byte[] bKeyPassword = Encoding.UTF8.GetBytes(keyPassword);

            byte[] bKeyCode = new byte[1024];
            byte[] bErrorInfo = new byte[1024];

            Int32 iKeyCodeLen = 0;
            Int32 iErrorInfoLen = 0;
            // Default result for combinations that call no native routine; e.g. retType 1 with
            // keyType 1 returns -1, and with both lengths still zero the output strings come back
            // empty.
            int ret = -1;
            switch (retType)
            {
                case 0:
                    ret = GetUkeyNo(bKeyPassword, bKeyCode, ref iKeyCodeLen, bErrorInfo, ref iErrorInfoLen);
                    break;
                case 1:
                    switch (keyType)
                    {
                        case "0":
                            ret = InitUkey(bKeyPassword, bKeyCode, ref iKeyCodeLen, bErrorInfo, ref iErrorInfoLen);
                            break;
                        case "1":
                            break;
                    }

                    break;

            }

            bKeyCodeStr = Encoding.UTF8.GetString(SubByte(bKeyCode, iKeyCodeLen));
            errorInfo = Encoding.UTF8.GetString(SubByte(bErrorInfo, iErrorInfoLen));
            return ret;

        }
    }
}
