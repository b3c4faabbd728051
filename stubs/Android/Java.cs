// Stands in for Mono.Android's Java bindings the app names: Java.Lang.Object/String/Exception,
// Javax.Net.Ssl's host name verifier, Android.Runtime.JniHandleOwnership and the generated resource
// ids (_Microsoft.Android.Resource.Designer).
namespace Java.Lang
{
    /// <summary>Base of every bound Java object.</summary>
    public class Object
    {
    }

    /// <summary>java.lang.String: a CharSequence wrapping a .NET string.</summary>
    public sealed class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public static implicit operator string(String s) => s?._value;
    }

    /// <summary>java.lang.Exception: only exceptions thrown by the Java side are of this type.</summary>
    public class Exception : System.Exception
    {
    }
}

namespace Javax.Net.Ssl
{
    public interface ISSLSession { }

    public interface IHostnameVerifier
    {
        bool Verify(string hostname, ISSLSession session);
    }

    public static class HttpsURLConnection
    {
        /// <summary>None: the app's only reader, IgnoreSSLHostnameVerifier, is never created.</summary>
        public static IHostnameVerifier DefaultHostnameVerifier => null;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>Resource ids generated from the app's Resources (only the ones the app names).</summary>
    public partial class ResourceConstant
    {
        public partial class Drawable
        {
            public const int notification_icon_background = 0x7f080001;
        }
    }
}
