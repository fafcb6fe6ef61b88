// Stand-in for Mono.Android's Android.Runtime: the members the Resource designer parts call.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.App { public class Activity : Java.Lang.Object { } }
namespace Android.Content { public class Context : Java.Lang.Object { } }
namespace Android.Widget { public class Toast : Java.Lang.Object { } }
