// Stand-in for SystemInterface.IO.IDirectory (the SystemWrapper package's testable face of System.IO.Directory):
// only the members the plug-in uses.
namespace SystemInterface.IO
{
    public interface IDirectory
    {
        bool Exists(string path);

        string[] GetFiles(string path);

        void CreateDirectory(string path);

        void Delete(string path, bool recursive);
    }
}
