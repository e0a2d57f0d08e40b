/*
 * Walks directory trees recursively with DirectoryInfo to total file sizes, delete files by age or
 * all files, and copy a tree to another path. Each walker handles the files of one directory and
 * then calls itself for every subdirectory, so directories themselves are never removed. Deletions
 * go through DeleteFile, which logs and swallows errors so one locked file does not stop the
 * sweep.
 */
using System;
using System.IO;

namespace Client.BELROBEX
{
    /// <summary>
    /// 文件操作类
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// 获取文件夹大小（包括子目录）
        /// </summary>
        /// <param name="dirPath"></param>
        public static long GetDirectoryLength(string dirPath)
        {
            //判断给定的路径是否存在,如果不存在则退出
            if (!Directory.Exists(dirPath))
                return 0;
            // Sums file lengths in bytes. A folder holding a 100-byte file and a subfolder holding
            // a 50-byte file gives 150.
            long len = 0;

            //定义一个DirectoryInfo对象
            DirectoryInfo di = new DirectoryInfo(dirPath);

            //通过GetFiles方法,获取di目录中的所有文件的大小
            foreach (FileInfo fi in di.GetFiles())
            {
                len += fi.Length;
            }
            DirectoryInfo[] dis = di.GetDirectories();

            //判断是否存在文件夹,如果存在,则递归调用该函数
            if (dis.Length > 0)
            {
                for (int i = 0; i < dis.Length; i++)
                {
                    // Each subdirectory's total comes from the same recursion, so stack depth
                    // grows with the nesting depth of the tree.
                    len += GetDirectoryLength(dis[i].FullName);

                }

            }

            //返回最终的结果　
            return len;

        }

        /// <summary>
        /// 清除n个月前的缓存文件
        /// </summary>
        /// <param name="cachePath">缓存目录</param>
        /// <param name="n">保留文件的月数</param>
        public static void ClearCacheFiles(string cachePath, int n)
        {
            // 判断给定的路径是否存在,如果不存在则退出
            if (!Directory.Exists(cachePath))
                return;
            //获取操作时间
            DateTime opTime = DateTime.Now.AddMonths(-n);
            //定义一个DirectoryInfo对象
            DirectoryInfo di = new DirectoryInfo(cachePath);

            //通过GetFiles方法,获取di目录中的所有文件
            foreach (FileInfo file in di.GetFiles())
            {
                // Files last written before now minus n months are deleted. With n = 3, a file
                // written four months ago goes and one written two months ago stays. An n of 0
                // puts the cutoff at the current time, and a negative n moves it into the future,
                // so every file falls before it.
                if (file.LastWriteTime < opTime)
                {
                    //删除文件
                    DeleteFile(file.FullName);
                }
            }
            DirectoryInfo[] dis = di.GetDirectories();

            //判断是否存在文件夹,如果存在,则递归调用该函数
            if (dis.Length > 0)
            {
                // Each level recomputes the cutoff from DateTime.Now with the same n.
                // Subdirectories lose their old files but are never deleted themselves.
                foreach (DirectoryInfo child in dis)
                {
                    //递归调用函数
                    ClearCacheFiles(child.FullName, n);
                }

            }
        }

        /// <summary>
        /// 清除缓存文件
        /// </summary>
        /// <param name="cachePath">缓存目录</param>
        public static void ClearCacheAllFiles(string cachePath)
        {
            // 判断给定的路径是否存在,如果不存在则退出
            if (!Directory.Exists(cachePath))
                return;
            //定义一个DirectoryInfo对象
            DirectoryInfo di = new DirectoryInfo(cachePath);

            //通过GetFiles方法,获取di目录中的所有文件
            foreach (FileInfo file in di.GetFiles())
            {
                //删除文件
                DeleteFile(file.FullName);
            }
            DirectoryInfo[] dis = di.GetDirectories();

            //判断是否存在文件夹,如果存在,则递归调用该函数
            if (dis.Length > 0)
            {
                // Subdirectories are emptied recursively but kept, so the folder structure
                // survives.
                foreach (DirectoryInfo child in dis)
                {
                    //递归调用函数
                    ClearCacheAllFiles(child.FullName);
                }
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public static void DeleteFile(string filePath)
        {
            try
            {
                // A path that no longer exists is skipped silently, and any exception from the
                // delete is logged, not rethrown.
                if (File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                //记录日志删除异常
                Loger.WriteServerLog(string.Format("[删除文件][路径:{0}]异常:", filePath) + e.Message, "FileHelper.DeleteFile", e);
            }
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static bool CopyFilesToNew(string sourcePath, string savePath)
        {
            // savePath is created before the try, so a failure to create it throws to the caller
            // instead of returning false.
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            try
            {
                string[] directoryNames = Directory.GetDirectories(sourcePath);
                string[] fileNames = Directory.GetFiles(sourcePath);
                if (fileNames.Length > 0)
                {
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        // Existing files at the destination are overwritten. Each path is rebuilt
                        // by joining the file name onto its folder with a backslash.
                        File.Copy(sourcePath + @"\" + Path.GetFileName(fileNames[i]), savePath + @"\" + Path.GetFileName(fileNames[i]), true);
                    }
                }

                if (directoryNames.Length > 0)
                {
                    for (int j = 0; j < directoryNames.Length; j++)
                    {
                        Directory.GetDirectories(sourcePath + @"\" + Path.GetFileName(directoryNames[j]));
                        // The first subdirectory that fails stops the copy and returns false;
                        // files already copied stay in place.
                        if (!CopyFilesToNew(sourcePath + @"\" + Path.GetFileName(directoryNames[j]), savePath + @"\" + Path.GetFileName(directoryNames[j])))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception inside the try, such as a missing sourcePath, returns false.
                return false;
            }
        }

    }
}
