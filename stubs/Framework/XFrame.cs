// Stand-in for the XFrame framework (not served by any registry): only the members this program calls.
using System;
using System.IO;
using System.Text;

namespace XFrame.Util
{
    public static class _c
    {
        /// <summary>The value as a whole number; 0 when it is not one.</summary>
        public static int ToInt(object value)
        {
            int i;
            return value != null && int.TryParse(value.ToString().Trim(), out i) ? i : 0;
        }

        public static string IfNull(string value)
        {
            return value ?? string.Empty;
        }
    }

    public static class _v
    {
        public static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }
    }

    public static class StringExtensions
    {
        public static string IfNull(this string value)
        {
            return _c.IfNull(value);
        }

        public static int ToInt(this string value)
        {
            return _c.ToInt(value);
        }
    }

    /// <summary>Reads the ids the web page sends: Base64 of UTF-8. Text that does not decode gives "".</summary>
    public static class Coder
    {
        public static string Decrypt(string value)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }
}

namespace XFrame.Json
{
    public static class JsonUtil
    {
        public static string ObjectToJson(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}

namespace XFrame.Data
{
    /// <summary>Writes log lines to log\yyyyMMdd.log beside the program.</summary>
    public class JLogger
    {
        public static readonly JLogger Current = new JLogger();
        private static readonly object _lock = new object();

        public void Info(string msg)
        {
            Write("INFO", msg, null);
        }

        public void Error(string msg)
        {
            Write("ERROR", msg, null);
        }

        public void Error(string msg, Exception ex)
        {
            Write("ERROR", msg, ex);
        }

        public void Error(string msg, string source, Exception ex)
        {
            Write("ERROR", "[" + source + "]" + msg, ex);
        }

        private void Write(string level, string msg, Exception ex)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            lock (_lock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + level + " " + msg + (ex == null ? "" : Environment.NewLine + ex) + Environment.NewLine);
            }
        }
    }
}
