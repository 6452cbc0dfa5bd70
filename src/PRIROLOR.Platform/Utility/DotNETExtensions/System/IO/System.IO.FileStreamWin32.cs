using global::System.IO;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.IO {
  /// <summary>
  /// A file stream opened the Win32 way (share mode and buffer size as given); hands on to
  /// System.IO.FileStream.
  /// </summary>
  public class FileStreamWin32 : FileStream {

    public FileStreamWin32(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
      : base(path, mode, access, share, bufferSize) {
    }
  }
}
