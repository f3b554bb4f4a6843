// Stand-in for Java.IO.File: a path on the phone's storage, with the real space of its volume.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Bytes of the volume holding this path; 0 when the path does not exist.</summary>
        public long TotalSpace => Volume()?.TotalSize ?? 0;

        /// <summary>Unallocated bytes of the volume holding this path; 0 when the path does not exist.</summary>
        public long FreeSpace => Volume()?.TotalFreeSpace ?? 0;

        DriveInfo Volume() => System.IO.File.Exists(Path) || Directory.Exists(Path) ? new DriveInfo(AbsolutePath) : null;

        /// <summary>Creates the file if it does not exist yet; false when it already did.</summary>
        public bool CreateNewFile()
        {
            try
            {
                using (new FileStream(Path, FileMode.CreateNew))
                {
                }
                return true;
            }
            catch (IOException) when (System.IO.File.Exists(Path))
            {
                return false;
            }
        }

        public override string ToString() => Path;
    }
}
