// Stand-in for Newtonsoft.Json.Utilities.AotHelper of the Unity build of Json.NET: it makes the AOT compiler keep
// generic collection types; .NET compiles generics at run time, so these are no-ops.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }

        public static void EnsureDictionary<TKey, TValue>()
        {
        }
    }
}
