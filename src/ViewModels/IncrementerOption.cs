/*
 * Chooses whether the first or the last value is raised or lowered.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public enum IncrementerOption
    {
        IncreaseFirst,
        DecreaseFirst,
        IncreaseLast,
        DecreaseLast,
    }
}
