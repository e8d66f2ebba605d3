using System;
using System.Security.Cryptography;
using System.Text;

namespace TordaZo
{
    /// <summary>
    /// Identifies this computer at sign-up: the hash of its name, in hex digits.
    /// </summary>
    class DeviceIDGenerator
    {
        public static String generate()
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }
}
