// Stand-in for Mono.Android's Java.Lang: a plain .NET object in place of the Java peer.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        readonly object value;

        public Object() { }

        Object(object value) { this.value = value; }

        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(int value) => new Object(value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value?.value);
        public static explicit operator int(Object value) => Convert.ToInt32(value?.value);

        public void Dispose() { }
    }
}

namespace Java.Security
{
    public class SecureRandom : System.Random
    {
    }
}
