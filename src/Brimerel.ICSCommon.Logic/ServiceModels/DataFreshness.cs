/*
 * Freshness levels with explicit values, from Fresh at 0 to VeryStale at 2.
 */
namespace Brimerel.Adapt.Logic.ServiceModels
{
    public enum DataFreshness
    {
        Fresh = 0,
        RecentlyStale = 1,
        VeryStale = 2
    }
}
