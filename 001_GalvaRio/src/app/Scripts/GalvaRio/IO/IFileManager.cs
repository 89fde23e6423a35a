/*
 * Contract for file operations on full paths: saving text or bytes, loading text, deleting,
 * copying, moving, copying directories, and checking existence and size.
 */
namespace GalvaRio.IO
{
    public interface IFileManager
    {
        void Save(string content, string fullFilePath);
        void Save(byte[] content, string fullFilePath);
        string LoadFileText(string fullFilePath);
        void DeleteFile(string fullFilePath);
        void CopyFile(string oldFilePath, string newFilePath);
        void MoveFile(string sourceFileName, string destFileName);
        void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs);
        bool ExistFile(string fullFilePath, bool checkSize);
        int GetFileSize(string filePath);
    }
}
