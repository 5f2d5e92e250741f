// Storage: a small working replacement for XNA's Microsoft.Xna.Framework.Storage (Xbox 360 storage devices).
// A StorageDevice is a real folder on this machine: the FITBA_SAVE_DIR environment setting, or by default
// "Fitba" under the user's local application data. OpenContainer(name) opens (and makes) a subfolder of it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public static string RootFolder = Environment.GetEnvironmentVariable("FITBA_SAVE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Fitba");

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(RootFolder, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        private string mPath;

        public StorageContainer(string path)
        {
            mPath = path;
            Directory.CreateDirectory(mPath);
        }

        public string Path
        {
            get { return mPath; }
        }

        public void Dispose()
        {
        }
    }
}
