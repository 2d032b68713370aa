// Stands in for the Unity engine: the Android bridge (no Java here: each call is logged and answers the default).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private readonly string m_className;

        /// <summary>
        /// Internal in this stub, unlike Unity, whose AndroidJavaObject constructor is public and
        /// also takes the Java constructor's arguments.
        /// </summary>
        internal AndroidJavaObject(string className)
        {
            m_className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Log("Call", methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Log("Call", methodName, args);
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Log("CallStatic", methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            Log("GetStatic", fieldName, new object[0]);
            return default(T);
        }

        private void Log(string kind, string member, object[] args)
        {
            Console.Error.WriteLine("Android " + m_className + "." + kind + " " + member + "(" + string.Join(", ", args) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
