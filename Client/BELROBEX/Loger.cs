/*
 * Static helpers send error messages to JLogger, with or without a source name and an exception.
 * UniqueCode hashes the machine name plus the first MAC address with MD5.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using XFrame.Data;

namespace Client.BELROBEX
{
    public class Loger
    {
        public static void WriteServerLog(string msg, string source)
        {
            JLogger.Current.Error(msg, source, null);
        }

        public static void WriteServerLog(string msg, string source, Exception ex)
        {
            JLogger.Current.Error(msg, source, ex);
        }

        public static void WriteErrorLog(string msg, Exception ex)
        {
            JLogger.Current.Error(msg, ex);
        }

        /// <summary>
        /// 本机标识码：机器名与首个网卡MAC的摘要，每次运行相同
        /// </summary>
        public static string UniqueCode
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + new Cmd.MacHelper().GetFirstMacAddress()));
                    // The 16 hash bytes render as "AB-CD-…", so removing the dashes leaves 32 hex
                    // characters; if no adapter qualifies, only the machine name is hashed.
                    return BitConverter.ToString(hash).Replace("-", "");
                }
            }
        }
    }
}
