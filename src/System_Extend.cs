/*
 * Converts strings to and from uppercase hex DES ciphertext, with _descKey supplying both the key
 * and the IV. Text becomes bytes through Encoding.Default, the system ANSI code page, so non-ASCII
 * text round-trips only between machines that share that code page.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SuperMap.RealEstate.Launcher
{
    /// <summary>
    /// 类型扩展
    /// </summary>
    public static class System_Extend
    {
        /// <summary>
        /// DES requires an 8-byte key and IV, so this must stay exactly 8 ASCII characters, because
        /// the Key setter rejects any other length.
        /// </summary>
        private const String _descKey = "CHANGEME";
        /// <summary>
        /// DES解密方法
        /// </summary>
        /// <param name="encryptText">要解密的字符串(十六进制字符串)</param>
        /// <returns></returns>
        public static string ToDecrypt(this string encryptText)
        {
            try
            {
                // Null and empty input are returned unchanged without being decrypted.
                if (String.IsNullOrEmpty(encryptText))
                {
                    return encryptText;
                }

                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    // Each pair of hex digits, in either case, becomes one byte, and an odd
                    // trailing digit is ignored, so "0A1" gives the single byte 0x0A.
                    byte[] inputByteArray = new byte[encryptText.Length / 2];
                    for (int x = 0; x < encryptText.Length / 2; x++)
                    {
                        int i = Convert.ToInt32(encryptText.Substring(x * 2, 2), 16);
                        inputByteArray[x] = (byte)i;
                    }
                    des.Key = ASCIIEncoding.ASCII.GetBytes(_descKey);
                    des.IV = ASCIIEncoding.ASCII.GetBytes(_descKey);
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        return Encoding.Default.GetString(ms.ToArray());
                    }
                }
            }
            catch
            {
                // Any failure, whether bad hex, a wrong key or bad padding, becomes this one
                // exception, and the original detail is lost.
                throw new Exception("要解密的字符串，不是一个合法的加密字符串！");
            }
        }

        /// <summary>
        /// DES加密方法
        /// </summary>
        /// <param name="value">要加密的字符串(加密后转为十六进制字符串)</param>
        /// <returns></returns>
        public static string ToEncrypt(this String value)
        {
            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    return value;
                }

                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    StringBuilder sb = new StringBuilder();
                    Byte[] inputByteArray = Encoding.Default.GetBytes(value);
                    des.Key = ASCIIEncoding.ASCII.GetBytes(_descKey);
                    des.IV = ASCIIEncoding.ASCII.GetBytes(_descKey);
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        // With the default PKCS7 padding the output is always whole 8-byte blocks.
                        // A 5-byte input gives 8 bytes, or 16 hex characters, and an 8-byte input
                        // gets a full extra block, giving 32 hex characters.
                        foreach (byte b in ms.ToArray())
                        {
                            sb.AppendFormat("{0:X2}", b);
                        }
                        return sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike decryption, encryption keeps the original exception as the inner
                // exception.
                throw new Exception("加密失败！", ex);
            }
        }
    }
}
