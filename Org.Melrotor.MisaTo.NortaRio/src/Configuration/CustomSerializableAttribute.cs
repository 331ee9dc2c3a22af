/*
 * Data-free marker attribute: on a field it includes that field in XML saving, and on a class it
 * makes instances serializable.
 */
using System;

namespace Org.Melrotor.MisaTo.NortaRio.Configuration {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple=false), Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class CustomSerializableAttribute : Attribute{
        public CustomSerializableAttribute() {
        }
    }
}
