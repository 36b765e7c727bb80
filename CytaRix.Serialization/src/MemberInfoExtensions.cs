using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace CytaRix.Serialization
{
    //this file contains internal extensions of other class types that are relevant
    //to serializing JSON in this library. These methods should not be used elsewhere
    //in the program

    //an internal extension of MemberInfo that helps identify whether a MemberInfo object is
    //a property with a setter
    internal static class MemberInfoExtensions
    {
        internal static bool IsPropertyWithSetter(this MemberInfo member)
        {
            var prop = member as PropertyInfo;
            // Passing true includes non-public setters; fields and other members give false.
            return prop?.GetSetMethod(true) != null;
        }
    }
}
