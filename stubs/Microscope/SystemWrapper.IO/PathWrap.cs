// Stand-in for SystemWrapper.IO.PathWrap: hands each call on to System.IO.Path.
using System.IO;
using SystemInterface.IO;

namespace SystemWrapper.IO
{
    public class PathWrap : IPath
    {
        public string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public string Combine(string path1, string path2, string path3)
        {
            return Path.Combine(path1, path2, path3);
        }

        public string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}
