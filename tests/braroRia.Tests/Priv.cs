using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace braroRia.Tests
{
    /// <summary>Reaches the private members that the program's own controls keep.</summary>
    static class Priv
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, All).GetValue(o);
        }
    }
}
