// Stand-in for the SimpleDiskUtils plugin: the free space of the disk that holds Application.persistentDataPath.
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        public static int CheckAvailableSpace(bool isExternalStorage)
        {
            DriveInfo drive = new DriveInfo(Path.GetFullPath(Application.persistentDataPath));
            return (int)(drive.AvailableFreeSpace / 1024 / 1024);
        }
    }
}
