using System;
using System.Reflection;

namespace Org.Melrotor.MisaTo.ACenter
{
    public class AssemblyHelper
    {
        /// <summary>
        /// The attribute of that type on the assembly, or null when it has none.
        /// </summary>
        public static T GetCustomAttribute<T>(Assembly assembly) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(assembly, typeof(T));
        }
    }
}
