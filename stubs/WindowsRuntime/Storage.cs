// Stand-in for the Windows Runtime storage API (Windows.Storage) that the ink capture uses; the
// Windows Runtime is not available here. It works on the file system.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
  public enum CreationCollisionOption
  {
    GenerateUniqueName
  }

  public sealed class StorageFile
  {
    internal StorageFile(string path)
    {
      Path = path;
    }

    public string Path { get; }
  }

  public sealed class StorageFolder
  {
    private readonly string _path;

    private StorageFolder(string path)
    {
      _path = path;
    }

    public static Task<StorageFolder> GetFolderFromPathAsync(string path)
    {
      if (!Directory.Exists(path))
      {
        throw new FileNotFoundException("No such folder.", path);
      }

      return Task.FromResult(new StorageFolder(System.IO.Path.GetFullPath(path)));
    }

    /// <summary>
    /// Creates an empty file; when the name is taken, "name (2).ext", "name (3).ext" and so on.
    /// </summary>
    public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
    {
      string stem = System.IO.Path.GetFileNameWithoutExtension(desiredName), extension = System.IO.Path.GetExtension(desiredName);
      for (int number = 1; ; number++)
      {
        string path = System.IO.Path.Combine(_path, number == 1 ? desiredName : stem + " (" + number + ")" + extension);
        try
        {
          using (new FileStream(path, FileMode.CreateNew))
          {
          }

          return Task.FromResult(new StorageFile(path));
        }
        catch (IOException) when (File.Exists(path))
        {
        }
      }
    }
  }
}
