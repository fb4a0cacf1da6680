/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): the frame loop the host drives.
 * Step runs fixed frames (Awake/Start/FixedUpdate of live behaviours, then coroutines, then the
 * Destroy calls deferred during the step); UnloadScene drops the scene's root objects;
 * Instantiate copies a hierarchy with its components' fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class StandInEngine
    {
        public static readonly List<GameObject> gameObjects = new List<GameObject>();
        public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        public static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static readonly List<Object> pendingDestroy = new List<Object>();
        public static bool inStep;
        public static int stepCount;
        public static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        public static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Step(int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                inStep = true;
                try
                {
                    stepCount++;
                    Time.time += Time.fixedDeltaTime;
                    // Only Awake, Start and FixedUpdate are sent here. Unity also calls OnEnable,
                    // Update and LateUpdate, which this loop never sends.
                    foreach (MonoBehaviour b in behaviours.ToArray())
                    {
                        // Awake needs only an active object; Start and FixedUpdate also need enabled.
                        if (b.isDestroyed || !b.gameObject.activeInHierarchy) continue;
                        if (!b.awakeCalled) RunAwake(b);
                        if (b.isDestroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                        if (!b.startCalled)
                        {
                            b.startCalled = true;
                            SendMessage(b, "Start");
                        }
                        if (!b.isDestroyed && b.enabled) SendMessage(b, "FixedUpdate");
                    }
                    foreach (Coroutine c in coroutines.ToArray())
                    {
                        // A coroutine stops only when its owner is destroyed, so one whose
                        // GameObject is inactive keeps advancing. Unity stops coroutines when that
                        // GameObject is deactivated.
                        if (c.owner.isDestroyed) coroutines.Remove(c);
                        else if (stepCount >= c.resumeStep && Time.time >= c.resumeAt - 1e-4f) Advance(c);
                    }
                }
                finally
                {
                    while (pendingDestroy.Count > 0)
                    {
                        Object obj = pendingDestroy[0];
                        pendingDestroy.RemoveAt(0);
                        DestroyNow(obj);
                    }
                    inStep = false;
                }
            }
        }

        // Destroys every root object not marked DontDestroyOnLoad and restarts the clock at 0.
        public static void UnloadScene()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && go.transform.parent is null && !go.dontDestroyOnLoad) DestroyNow(go);
            }
            // Unity's Time.time keeps running across scene loads, but here the clock restarts.
            // Each pending WaitForSeconds target is therefore moved back by the old time, which
            // keeps its remaining wait.
            foreach (Coroutine c in coroutines) c.resumeAt -= Time.time;
            Time.time = 0f;
        }

        public static void RunAwake(MonoBehaviour b)
        {
            b.awakeCalled = true;
            SendMessage(b, "Awake");
        }

        // Calls the parameterless instance method of that name (any visibility, declared on the
        // type or a base); a returned IEnumerator is started as a coroutine.
        public static void SendMessage(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            object result = null;
            try
            {
                result = method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            if (result is IEnumerator routine) StartCoroutine(b, routine);
        }

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        // Runs the routine to its next yield; every yield waits at least until the next step.
        public static void Advance(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch
            {
                coroutines.Remove(c);
                throw;
            }
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            c.resumeStep = stepCount + 1;
            // Only WaitForSeconds delays longer than one step. Any other yielded value, including
            // a nested IEnumerator or Coroutine, resumes on the next step, while Unity waits for a
            // nested routine to finish.
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : float.NegativeInfinity;
        }

        // A GameObject takes its children and components with it; OnDestroy runs on behaviours that woke.
        public static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            if (obj is GameObject go)
            {
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                DestroyTree(go);
            }
            else if (obj is Component component)
            {
                // Destroying a Transform is skipped without a message here; Unity refuses it and
                // logs an error.
                if (component is Transform) return;
                component.gameObject.components.Remove(component);
                DestroyComponent(component);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        public static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.isDestroyed = true;
            gameObjects.Remove(go);
        }

        public static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Remove(b);
                if (b.awakeCalled) SendMessage(b, "OnDestroy");
            }
            c.isDestroyed = true;
        }

        public static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsLive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object single = Object.ShallowCopy(original);
                single.name = original.name + "(Clone)";
                CopyFields(single, map);
                return single;
            }
            var copies = new List<Component>();
            GameObject root = CopyTree(source, map, copies);
            root.name = source.name + "(Clone)";
            // without a pose or a parent the copy keeps the original's world pose
            if (!(parent is null)) root.transform.SetParent(parent, false);
            if (setPose || parent is null)
            {
                root.transform.position = setPose ? position : source.transform.position;
                root.transform.rotation = setPose ? rotation : source.transform.rotation;
            }
            // CopyFields visits every instance field, including private and non-serialized ones.
            // Unity's Instantiate carries over only serialized fields.
            foreach (Component c in copies) CopyFields(c, map);
            behaviours.AddRange(copies.OfType<MonoBehaviour>());
            foreach (MonoBehaviour b in copies.OfType<MonoBehaviour>())
            {
                if (!b.isDestroyed && !b.awakeCalled && b.gameObject.activeInHierarchy) RunAwake(b);
            }
            return map[original];
        }

        public static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> copies)
        {
            var go = new GameObject(source.name) { activeSelf = source.activeSelf };
            Transform t = go.transform, st = source.transform;
            map[source] = go;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Object.ShallowCopy(c);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            foreach (Transform child in st.children)
            {
                Transform ct = CopyTree(child.gameObject, map, copies).transform;
                ct.parentTransform = t;
                t.children.Add(ct);
            }
            return go;
        }

        // References into the copied hierarchy point at the copy; arrays, List<T> and
        // Dictionary<K,V> fields get new collections with the same remapping per element.
        public static void CopyFields(Object obj, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in InstanceFields(obj.GetType()))
            {
                object value = f.GetValue(obj);
                object copy = CopyValue(value, map);
                if (!ReferenceEquals(value, copy)) f.SetValue(obj, copy);
            }
        }

        public static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object || value is null) return Remap(value, map);
            if (value is Array array && array.Rank == 1)
            {
                var copy = (Array)array.Clone();
                if (copy is object[] items)
                {
                    for (int i = 0; i < items.Length; i++) items[i] = Remap(items[i], map);
                }
                return copy;
            }
            Type type = value.GetType();
            // Instances of other classes stay shared between the original and the copy. Unity
            // serializes serializable classes by value, so its copies get their own instances.
            if (!type.IsGenericType) return value;
            Type definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(Remap(item, map));
                return list;
            }
            if (definition == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)value) dictionary[Remap(e.Key, map)] = Remap(e.Value, map);
                return dictionary;
            }
            return value;
        }

        public static object Remap(object value, Dictionary<Object, Object> map) => value is Object obj && map.TryGetValue(obj, out Object copy) ? copy : value;

        public static FieldInfo[] InstanceFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            return fieldCache[type] = list.ToArray();
        }
    }
}
