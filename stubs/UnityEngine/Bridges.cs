// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJNI, ...): there is
// no Java VM here, so calls do nothing and return defaults. Also the editor attributes.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, object[] args) { return IntPtr.Zero; }
        public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, object[] args) { return false; }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return IntPtr.Zero; }
        /// <summary>
        /// Returns the same array unchanged; Unity's converts the arguments into JNI values
        /// (jvalue[]).
        /// </summary>
        public static object[] CreateJNIArgArray(object[] args) { return args; }
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }
}

namespace UnityEngine.Cloud.Analytics
{
    /// <summary>Stand-in for the analytics service: events go nowhere.</summary>
    public static class UnityAnalytics
    {
        public static void StartSDK(string appId) { }
        public static void CustomEvent(string customEventName, System.Collections.Generic.IDictionary<string, object> eventData) { }
        public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) { }
    }
}
