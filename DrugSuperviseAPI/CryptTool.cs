/*
 * Static wrappers that pass UTF-8 text and a key to the native Encrypt and Decrypt routines and
 * decode the written bytes back to a string. Each call allocates a fixed output buffer and trims
 * it to the length the native side reports; the return value is the native status, which the
 * upload methods treat as failure when nonzero.
 */
using System;
using System.Text;

namespace DrugSuperviseAPI
{
    public class CryptTool
    {
        public static int Encrypt(string sData, string key, ref string rData)
        {

            byte[] bsData = Encoding.UTF8.GetBytes(sData);
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            // 8 MiB output buffer, 8 * 1024 * 1024 = 8388608 bytes, as BillInterface.Encrypt uses, so
            // every plaintext that fits Decrypt's 1 MiB can be encrypted.
            byte[] bRData = new byte[8388608];

            Int32 iCount = 0;

            int ret = PiatsInterface.Encrypt(bsData, bKey, bRData, ref iCount);

            rData = Encoding.UTF8.GetString(SubByte(bRData, iCount));
          
            return ret;
        }
        public static int Decrypt(string sData, string key, ref string rData)
        {

            byte[] bsData = Encoding.UTF8.GetBytes(sData);
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            // Decryption output is limited to this 1 MiB buffer, one eighth of Encrypt's.
            byte[] bRData = new byte[1024 * 1024];

            Int32 iCount = 0;

            int ret = PiatsInterface.Decrypt(bsData, bKey, bRData, ref iCount);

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
