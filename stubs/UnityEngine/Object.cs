/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): the base Object with its null-like
 * equality for destroyed objects, Destroy, Instantiate (deep copy of a hierarchy) and
 * ScriptableObject. The copying itself is in StandInEngine.Instantiate.
 */
using System;

namespace UnityEngine
{
    public class Object
    {
        public static int lastInstanceId;

        public int instanceId = ++lastInstanceId;
        public bool isDestroyed;
        public string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }


        // Live = a real reference that has not been destroyed; everything else acts as null.
        public static bool IsLive(Object obj) => !(obj is null) && !obj.isDestroyed;

        public static implicit operator bool(Object obj) => IsLive(obj);

        public static bool operator ==(Object a, Object b)
        {
            bool liveA = IsLive(a), liveB = IsLive(b);
            return liveA && liveB ? ReferenceEquals(a, b) : liveA == liveB;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Deferred to the end of the step while StandInEngine.Step runs, immediate otherwise.
        public static void Destroy(Object obj)
        {
            if (obj is null) return;
            if (StandInEngine.inStep) StandInEngine.pendingDestroy.Add(obj);
            else StandInEngine.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj) => StandInEngine.DestroyNow(obj);

        // Marks the root of the object's hierarchy so StandInEngine.UnloadScene keeps it.
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (!(go is null)) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)StandInEngine.Instantiate(original, null, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)StandInEngine.Instantiate(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)StandInEngine.Instantiate(original, parent, false, default, default);
        }

        // Copy of every instance field with a fresh Object-level identity.
        public static Object ShallowCopy(Object original)
        {
            var copy = (Object)original.MemberwiseClone();
            copy.instanceId = ++lastInstanceId;
            copy.isDestroyed = false;
            if (copy is MonoBehaviour b) b.awakeCalled = b.startCalled = false;
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}
