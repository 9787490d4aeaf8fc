/*
 * Saves and loads flat settings objects as INI-style text. Writing emits a [Config] header
 * followed by one Name=Value line for each public read-write instance property, formatted with the
 * invariant culture. Reading starts from a new default object and sets each matching writable
 * property from its line. Both methods log exceptions through LogHelper and report failure as
 * false instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Vellevia.SharePrint.ShareModules.Helpers
{
    /// <summary>
    /// INI 配置文件读写：对象的每个公共属性一行 Key=Value
    /// </summary>
    public static class ConfigHelper
    {
        private const string Section = "[Config]";

        /// <summary>
        /// 写配置文件
        /// </summary>
        /// <param name="path">INI 文件路径</param>
        /// <param name="obj">配置对象</param>
        /// <param name="overwrite">true 覆盖已有文件</param>
        public static bool WriteConfig(string path, object obj, bool overwrite)
        {
            try
            {
                // Without overwrite, an existing file is left untouched and the method returns
                // false.
                if (obj == null || string.IsNullOrWhiteSpace(path) || (!overwrite && File.Exists(path)))
                {
                    return false;
                }

                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // A null property value is written as an empty string after the equals sign.
                var lines = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite)
                    .Select(p => $"{p.Name}={Convert.ToString(p.GetValue(obj), CultureInfo.InvariantCulture)}");
                File.WriteAllLines(path, new[] { Section }.Concat(lines));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 读配置文件；文件不存在时返回默认对象
        /// </summary>
        public static bool ReadConfig<T>(string path, out T config) where T : new()
        {
            // config is assigned before anything can fail, so callers always receive a non-null
            // object. It is left partly filled if a later line throws.
            config = new T();
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    return false;
                }

                foreach (string line in File.ReadAllLines(path))
                {
                    int index = line.IndexOf('=');
                    // Lines with no '=' or with '=' first, such as the [Config] header and blank
                    // lines, are skipped. Keys that match no writable property are ignored below.
                    if (index <= 0)
                    {
                        continue;
                    }

                    PropertyInfo property = typeof(T).GetProperty(line.Substring(0, index).Trim());
                    if (property != null && property.CanWrite)
                    {
                        string value = line.Substring(index + 1).Trim();
                        // The text is parsed into the property's type with the invariant culture,
                        // so "1.5" reads back as 1.5 whatever the machine locale. A value that
                        // does not parse throws, and the whole read then returns false.
                        property.SetValue(config, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                return false;
            }
        }
    }
}
