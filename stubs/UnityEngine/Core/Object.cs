// Stand-in for Unity's UnityEngine.Object and ScriptableObject: Unity null semantics (a destroyed object == null),
// Instantiate as a deep copy of the serialized state, Destroy at the end of the frame, DontDestroyOnLoad, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name = "";
        [NonSerialized] readonly int m_Id = ++s_NextId;

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.name : m_Name;
            set
            {
                if (this is Component c && c.m_GameObject != null) c.m_GameObject.name = value;
                else m_Name = value ?? "";
            }
        }

        public int GetInstanceID() => m_Id;

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_Id;

        /// <summary>
        /// A component's ToString uses its own stored name, which stays empty while it is on a
        /// GameObject, so it shows " (Type)", whereas Unity shows the GameObject's name.
        /// </summary>
        public override string ToString() => IsNull(this) ? "null" : $"{m_Name} ({GetType().FullName})";

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene != 0) go.m_Scene = Engine.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (Component c in go.m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, false, default, default);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, true, position, rotation);

        static T Clone<T>(T original, Transform parent, bool worldStays, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original is Component oc ? oc.gameObject : original as GameObject;
            if (src == null)
            {
                Object copy = (Object)Engine.NewInstance(original.GetType());
                map[original] = copy;
                Cloner.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject root = Cloner.CopyTree(src, map);
            root.m_Scene = parent != null ? parent.gameObject.sceneHandle : Engine.ActiveScene;
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component from) Cloner.CopyFields(from, pair.Value, map);
            root.name = src.name + "(Clone)";
            Transform t = root.transform;
            Engine.s_Deferred++;
            try
            {
                Place(src.transform, t, parent, worldStays, place, position, rotation);
            }
            finally
            {
                Engine.s_Deferred--;
            }
            Engine.SyncTree(root);
            return (T)map[original];
        }

        static void Place(Transform src, Transform t, Transform parent, bool worldStays, bool place, Vector3 position, Quaternion rotation)
        {
            if (place)
            {
                t.SetParent(parent, false);
                t.position = position;
                t.rotation = rotation;
            }
            else if (worldStays)
            {
                t.localPosition = src.position;
                t.localRotation = src.rotation;
                t.localScale = src.lossyScale;
                t.SetParent(parent, true);
            }
            else
            {
                t.SetParent(parent, false);
            }
        }
    }

    static class Cloner
    {
        const int MaxDepth = 10;

        internal static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component copy;
                if (c is Transform)
                {
                    copy = c is RectTransform && !(go.transform is RectTransform) ? go.ReplaceTransform() : go.transform;
                    ((Transform)copy).CopyLocal((Transform)c);
                }
                else
                {
                    copy = (Component)Engine.NewInstance(c.GetType());
                    copy.m_GameObject = go;
                    go.m_Components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.AttachTo(go.transform);
            }
            return go;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = f.GetValue(from);
                    if (Convert(v, f.FieldType, engineType, map, depth, out object nv)) f.SetValue(to, nv);
                }
            }
        }

        internal static void InitFields(object obj, int depth = 0)
        {
            for (Type t = obj.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(obj) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(obj, "");
                    else if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
                    else if (depth < MaxDepth && IsSerializableClass(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = Activator.CreateInstance(ft);
                        f.SetValue(obj, value);
                        InitFields(value, depth + 1);
                    }
                }
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System") || t.Assembly == typeof(Object).Assembly);
        }

        static bool Convert(object v, Type type, bool engineType, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // A null field stays null in the clone; Unity's serializer would give a serializable
            // class field a fresh instance and an array or list field an empty one.
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out object m)) result = m;
                return true;
            }
            if (v is Delegate d)
            {
                if (!engineType) return false;
                result = RepointDelegate(d, map);
                return true;
            }
            if (depth >= MaxDepth) return false;
            Type vt = v.GetType();
            // Any struct is copied whole, including one without [Serializable] that Unity would
            // not copy, and object references inside it are not remapped to the clone.
            if (vt.IsValueType) return true;
            if (v is Array arr)
            {
                Type et = vt.GetElementType();
                Array na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (Convert(arr.GetValue(i), et, engineType, map, depth + 1, out object e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                IList nl = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)v)
                    nl.Add(Convert(item, et, engineType, map, depth + 1, out object e) ? e : null);
                result = nl;
                return true;
            }
            if (IsSerializableClass(vt))
            {
                // Two fields that share one serializable class instance still share one copy here,
                // while Unity's inline serialization gives each field its own copy.
                if (map.TryGetValue(v, out object done))
                {
                    result = done;
                    return true;
                }
                object copy = Engine.NewInstance(vt);
                map[v] = copy;
                CopyFields(v, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }

        static Delegate RepointDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target is Object target && map.TryGetValue(target, out object copy))
                    p = Delegate.CreateDelegate(part.GetType(), copy, part.Method);
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Engine.NewInstance(type);
            Cloner.InitFields(so);
            return so;
        }
    }
}
