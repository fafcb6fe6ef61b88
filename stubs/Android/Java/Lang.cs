// Stand-in for Mono.Android's Java.Lang: a plain .NET object in place of the Java peer.
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Security
{
    public class SecureRandom : System.Random
    {
    }
}
