using System;
using System.Text;

namespace DrugSuperviseAPI
{
    /// <summary>
    /// Encryption and decryption for uploaded bill files. The output is limited to the 1 MiB buffer.
    /// </summary>
    public class CryptTool
    {
        private delegate int CryptFunction(byte[] bSData, byte[] bKey, byte[] bRData, ref Int32 iRDataLen);

        public static int Encrypt(string sData, string key, ref string rData)
        {
            return Crypt(PiatsInterface.Encrypt, sData, key, ref rData);
        }
        public static int Decrypt(string sData, string key, ref string rData)
        {
            return Crypt(PiatsInterface.Decrypt, sData, key, ref rData);
        }
        private static int Crypt(CryptFunction function, string sData, string key, ref string rData)
        {

            byte[] bsData = Encoding.UTF8.GetBytes(sData);
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            // 1024 * 1024 = 1048576 bytes; larger plaintext cannot come back through this buffer.
            byte[] bRData = new byte[1024 * 1024];

            Int32 iCount = 0;

            int ret = function(bsData, bKey, bRData, ref iCount);

            rData = Encoding.UTF8.GetString(SubByte(bRData, iCount));
          
            return ret;
        }
        private static byte[] SubByte(byte[] data, int len)
        {
            byte[] buf = new byte[len];
            System.IO.MemoryStream mem = new System.IO.MemoryStream(data);
            mem.Read(buf, 0, len);
            mem.Dispose();
            return buf;
        }
    }
}
