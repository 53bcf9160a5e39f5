// Stand-in for the SystemWrapper library, which is not served here: only the members printerHelp calls.
namespace SystemInterface.IO
{
    public interface IFile
    {
        bool Exists(string path);
    }

    public static class PathSafe
    {
        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }
    }
}

namespace SystemWrapper.IO
{
    public class FileWrap : SystemInterface.IO.IFile
    {
        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }
    }
}
