// Stand-in for Unity's Collections package namespace Unity.Collections.LowLevel.Unsafe, written from src/: the game
// only names it in a using directive and uses none of its members, so it holds the package's UnsafeUtility class empty.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
    }
}
