/*
 * Builds the shared data folder under the machine-wide application data directory, along with the
 * INI configuration file paths for each printer model inside it.
 */
using System;
using System.IO;

namespace Vellevia.SharePrint.ShareModules.Memory
{
    /// <summary>
    /// 共享路径：程序数据目录及各机型配置文件
    /// </summary>
    public static class ShareMemery
    {
        /// <summary>
        /// 程序数据目录（ProgramData 下），获取时自动创建
        /// </summary>
        public static string ProgramDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Vellevia", "SharePrint");
                // The folder is created on every read, so any path derived from this property
                // points into an existing directory. CreateDirectory does nothing when the folder
                // already exists.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// T50/T80S 配置文件
        /// </summary>
        public static string ConfigFilePath_T50 => Path.Combine(ProgramDataPath, "T50.ini");

        /// <summary>
        /// SP 配置文件
        /// </summary>
        public static string ConfigFilePath_SP => Path.Combine(ProgramDataPath, "SP.ini");

        /// <summary>
        /// LP 配置文件
        /// </summary>
        public static string ConfigFilePath_LP => Path.Combine(ProgramDataPath, "LP.ini");
    }
}
