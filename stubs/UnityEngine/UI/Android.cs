// Part of the Unity stand-in (Android): AndroidJavaClass, AndroidJavaObject and AndroidJNI as they behave on a
// machine that is not an Android device: there is no Java VM, so making a Java object or calling into one
// throws, while the thread and local-frame bookkeeping of AndroidJNI has nothing to do and returns 0.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		protected static Exception NoJavaVM(string what)
		{
			return new Exception("JNI: no Java VM (not running on Android): " + what);
		}

		protected AndroidJavaObject() { }

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw NoJavaVM(methodName); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw NoJavaVM(methodName); }
		public FieldType Get<FieldType>(string fieldName) { throw NoJavaVM(fieldName); }
		public FieldType GetStatic<FieldType>(string fieldName) { throw NoJavaVM(fieldName); }
		public IntPtr GetRawObject() { throw NoJavaVM("GetRawObject"); }
		/// <summary>
		/// This releases nothing here; Unity's Dispose frees the Java reference.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { throw NoJavaVM("class " + className); }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static int PushLocalFrame(int capacity) { return 0; }
		public static IntPtr PopLocalFrame(IntPtr ptr) { return IntPtr.Zero; }

		public static char[] FromCharArray(IntPtr array)
		{
			throw new Exception("JNI: no Java VM (not running on Android): FromCharArray");
		}
	}
}
