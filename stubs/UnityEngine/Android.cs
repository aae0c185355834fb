// Stand-in for UnityEngine's Android Java bridge (AndroidJavaClass, AndroidJavaObject): no Java VM here,
// so a static call is written to the log, and a static field reads as a blank object.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string className;

        public AndroidJavaObject(string className) { this.className = className; }

        /// <summary>
        /// Any field name succeeds here and gives an object named after it. Unity throws when the
        /// Java field does not exist.
        /// </summary>
        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject { return (T)new AndroidJavaObject(className + "." + fieldName); }
        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("Java " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public override string ToString() { return className; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) {}
    }
}
