// Stand-in for SystemInterface.IO.IFile (the SystemWrapper package's testable face of System.IO.File):
// only the members the plug-in uses.
namespace SystemInterface.IO
{
    public interface IFile
    {
        bool Exists(string path);

        void Delete(string path);
    }
}
