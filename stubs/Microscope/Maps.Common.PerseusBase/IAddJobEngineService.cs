// Stand-in for the host's service that takes a plug-in's job engine (Maps.Common.PerseusBase).
namespace Maps.Common.PerseusBase
{
    public interface IAddJobEngineService
    {
        void AddJobEngine(IJobEngine jobEngine);
    }
}
