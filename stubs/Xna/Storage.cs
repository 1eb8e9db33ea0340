// Stand-in for XNA Framework 3.1: storage. A device is always connected; its containers are real
// folders under Storage/ in the working directory. TitleLocation is the program's output folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected { get { return true; } }
        public long FreeSpace { get { return 1L << 30; } }
        public long TotalSpace { get { return 1L << 31; } }
        public StorageContainer OpenContainer(string titleName) { return new StorageContainer(this, titleName); }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(StorageDevice device, string title)
        {
            StorageDevice = device;
            TitleName = title;
            Path = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "Storage", title);
            Directory.CreateDirectory(Path);
        }
        public static string TitleLocation { get { return AppContext.BaseDirectory; } }
        public StorageDevice StorageDevice { get; private set; }
        public string TitleName { get; private set; }
        public string Path { get; private set; }
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }
}
