/*
 * Hashes a string's UTF-8 bytes with SHA-1 and returns the digest as uppercase hexadecimal text.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Wallpaper.Core
{
    public class Sha1API
    {
        /// <summary>
        /// 获取Sha1值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Sha1(string str)
        {
            var encoding = new UTF8Encoding();

            byte[] bytes = encoding.GetBytes(str);

            var builder = new StringBuilder();

            using var sha1 = SHA1.Create();

            foreach (var b in sha1.ComputeHash(bytes))
            {
                // X2 pads each byte to two uppercase digits, so 0x0A becomes 0A and the result is
                // always 40 characters.
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }
    }
}
