// Stands in for Mono.Android's Java bindings the app names: Java.Lang.Object/String/Exception,
// Javax.Net.Ssl's host name verifier, Android.Runtime.JniHandleOwnership and the generated resource
// ids (_Microsoft.Android.Resource.Designer).
namespace Java.Lang
{
    /// <summary>Base of every bound Java object.</summary>
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        public void Dispose() { }
    }

    /// <summary>java.lang.String: a CharSequence wrapping a .NET string.</summary>
    public sealed class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
        public static implicit operator string(String s) => s?._value;
    }

    /// <summary>java.lang.Exception: only exceptions thrown by the Java side are of this type.</summary>
    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}

namespace Javax.Net.Ssl
{
    public interface ISSLSession { string PeerHost { get; } }

    public interface IHostnameVerifier
    {
        bool Verify(string hostname, ISSLSession session);
    }

    public static class HttpsURLConnection
    {
        /// <summary>The platform's verifier: the name must be the session's peer host.</summary>
        public static IHostnameVerifier DefaultHostnameVerifier { get; set; } = new DefaultVerifier();

        sealed class DefaultVerifier : Java.Lang.Object, IHostnameVerifier
        {
            public bool Verify(string hostname, ISSLSession session) =>
                session != null && string.Equals(hostname, session.PeerHost, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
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
