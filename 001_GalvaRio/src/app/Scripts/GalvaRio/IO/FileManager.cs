/*
 * Gives static access to file operations by passing every call unchanged to one shared
 * IFileManager, which the static constructor creates once as a FileStorageManager. Callers
 * therefore get that class's behaviour, such as silent no-ops for missing sources and sizes given
 * in whole megabytes.
 */
namespace GalvaRio.IO
{
    public static class FileManager
    {
        /// <summary>
        /// This is the only instance, so changing the implementation here changes the behaviour for
        /// every caller.
        /// </summary>
        static IFileManager manager;

        static FileManager()
        {
            manager = new FileStorageManager();
        }

        public static void Save(string content, string fullFilePath)
        {
            manager.Save(content, fullFilePath);
        }

        public static void Save(byte[] content, string fullFilePath)
        {
            manager.Save(content, fullFilePath);
        }

        public static string LoadFileText(string fullFilePath)
        {
            return manager.LoadFileText(fullFilePath);
        }

        public static void DeleteFile(string fullFilePath)
        {
            manager.DeleteFile(fullFilePath);
        }

        public static void CopyFile(string oldFilePath, string newFilePath)
        {
            manager.CopyFile(oldFilePath, newFilePath);
        }

        public static void MoveFile(string sourceFileName, string destFileName)
        {
            manager.MoveFile(sourceFileName, destFileName);
        }

        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            manager.CopyDirectory(sourceDirName, destDirName, copySubDirs);
        }

        /// <summary>
        /// With checkSize, a file that exists but is empty counts as absent.
        /// </summary>
        public static bool ExistFile(string fullFilePath, bool checkSize = false)
        {
            return manager.ExistFile(fullFilePath, checkSize);
        }

        public static int GetFileSize(string filePath)
        {
            return manager.GetFileSize(filePath);
        }
    }
}
