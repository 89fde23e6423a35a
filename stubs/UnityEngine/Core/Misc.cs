// Stand-in for Unity's Animator, Light and TextMesh (state only, nothing is drawn or animated) and for the Android JNI
// bridge, which exists only on Android devices: in the Editor its calls fail as Unity's do off the device.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public void SetFloat(string name, float value) { }
        public void SetBool(string name, bool value) { }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public struct jvalue { }

    public class AndroidJavaClass
    {
        public AndroidJavaClass(string className) => throw new PlatformNotSupportedException("AndroidJavaClass " + className + ": JNI is available on Android only.");
        public IntPtr GetRawClass() => IntPtr.Zero;
    }

    public static class AndroidJNI
    {
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => IntPtr.Zero;
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetObjectClass(IntPtr obj) => IntPtr.Zero;
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => IntPtr.Zero;
        public static string GetStringUTFChars(IntPtr str) => null;
        public static void DeleteLocalRef(IntPtr obj) { }
    }
}
