/*
 * Names the cache variant a pathfinder query reads; Default applies when none is given.
 */
namespace Fennelia.Pathfinding
{
    public enum PathfinderCacheType
    {
        Default,
        Custom,
        Static
    }
}
