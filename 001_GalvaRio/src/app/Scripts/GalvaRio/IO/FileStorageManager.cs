/*
 * Does file work directly on disk through System.IO. Both saves first create any missing parent
 * folder. Reading, deleting, copying and moving first check that the source exists; for a missing
 * file they log an error or do nothing instead of throwing. CopyDirectory throws for a missing
 * source and recurses into subfolders.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GalvaRio.IO
{
    public class FileStorageManager : IFileManager
    {
        public FileStorageManager()
        { }

        public void Save(string content, string fullFilePath)
        {
            // FileInfo is used only to reach the parent folder so it can be created before
            // writing; WriteAllBytes then replaces any existing file.
            FileInfo info = new FileInfo(fullFilePath);
            //ディレクトリが無かったら作る
            if (!info.Directory.Exists)
            {
                info.Directory.Create();
            }
            // Encoding.UTF8.GetBytes writes no byte order mark, and ReadAllText in LoadFileText
            // reads UTF-8 by default.
            File.WriteAllBytes(fullFilePath, System.Text.Encoding.UTF8.GetBytes(content));
        }

        public void Save(byte[] content, string fullFilePath)
        {
            FileInfo info = new FileInfo(fullFilePath);
            //ディレクトリが無かったら作る
            if (!info.Directory.Exists)
            {
                info.Directory.Create();
            }
            File.WriteAllBytes(fullFilePath, content);
        }

        /// <summary>
        /// 低階層
        /// </summary>
        public string LoadFileText(string fullFilePath)
        {
            if (File.Exists(fullFilePath))
            {
                return File.ReadAllText(fullFilePath);
            }
            else
            {
                Debug.LogError("FileManager.LoadFileText() file not exist");
                // From the return value alone, callers cannot tell a missing file from an empty
                // one.
                return string.Empty;
            }
        }

        /// <summary>
        /// 低階層
        /// </summary>
        public void DeleteFile(string fullFilePath)
        {
            if (File.Exists(fullFilePath))
            {
                File.Delete(fullFilePath);
            }
        }

        /// <summary>
        /// 低階層
        /// </summary>
        public void CopyFile(string oldFilePath, string newFilePath)
        {
            if (File.Exists(oldFilePath))
            {
                // Without an overwrite flag, File.Copy throws if newFilePath already exists; a
                // missing source is skipped silently.
                File.Copy(oldFilePath, newFilePath);
            }
        }

        public void MoveFile(string sourceFileName, string destFileName)
        {
            if (File.Exists(sourceFileName))
            {
                File.Move(sourceFileName, destFileName);
            }
        }

        /// <summary>
        /// 低階層
        /// </summary>
        public void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a destination created
            // inside the source is not in this list.
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // With overwrite false, a file of the same name already in the destination makes
                // CopyTo throw IOException.
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    CopyDirectory(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        public bool ExistFile(string fullFilePath, bool checkSize = false)
        {
            if (fullFilePath == null)
            {
                return false;
            }

            // Paths that are only whitespace count as missing, so File.Exists is never asked about
            // them.
            if (string.IsNullOrEmpty(fullFilePath.Trim()))
            {
                return false;
            }

            if (!File.Exists(fullFilePath))
            {
                return false;
            }

            if (checkSize)
            {
                FileInfo file = new FileInfo(fullFilePath);

                if (file.Length <= 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        public int GetFileSize(string filePath)
        {
            FileInfo file = new FileInfo(filePath);
            // FileInfo.Length throws FileNotFoundException for a missing file; an empty file
            // returns 0 here.
            if (file.Length == 0)
                return 0;

            // Truncates to whole megabytes: 3,670,016 bytes is 3.5 MB and gives 3.
            int fileSizeInMB = (int)((float)file.Length / 1024f / 1024f);

            // Any non-empty file under 1 MB reports 1; for example, 524,288 bytes gives 0.5, which
            // truncates to 0 and is raised to 1.
            if (fileSizeInMB == 0)
                fileSizeInMB = 1;

            return fileSizeInMB;
        }
    }
}
