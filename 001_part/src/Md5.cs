using System;
using System.Security.Cryptography;
using System.Text;

namespace xx.Md5
{
    public class Md5Helper
    {
        /// <summary>
        /// The hash in which B_SysUser.c_Pwd is kept: MD5 of the UTF-8 text, 32 upper-case hex digits.
        /// </summary>
        public static string GetMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }
    }
}
