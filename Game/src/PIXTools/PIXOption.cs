/*
 * Holds a profiling option enum whose one member, DisallowProfiling, equals 1.
 */
namespace PIXTools
{
    public enum PIXOption
    {
        DisallowProfiling = 1
    }
}
