// Stand-in for the Unity engine: ScriptableObject, a data asset (gets no messages here).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
            Lifecycle.scriptableObjects.Add(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) =>
            (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
