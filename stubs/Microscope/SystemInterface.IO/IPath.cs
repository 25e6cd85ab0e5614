// Stand-in for SystemInterface.IO.IPath (the SystemWrapper package's testable face of System.IO.Path):
// only the members the plug-in uses.
namespace SystemInterface.IO
{
    public interface IPath
    {
        string Combine(string path1, string path2);

        string Combine(string path1, string path2, string path3);

        string GetExtension(string path);

        string GetTempPath();
    }
}
