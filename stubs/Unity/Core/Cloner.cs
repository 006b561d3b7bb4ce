// Stand-in of Unity (core: Instantiate's copy of serialized fields): not the real engine; only what src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones a GameObject hierarchy (or a ScriptableObject). Each component is a new instance
    /// (field initializers run), then its serialized fields are copied:
    /// - script types: public or [SerializeField] instance fields, not [NonSerialized], not readonly;
    /// - stand-in engine types (this assembly): every instance field, as Unity serializes their state;
    /// - never delegates. UnityEngine.Object references into the cloned hierarchy point at the
    ///   clones, others are kept. Arrays, List&lt;T&gt;, structs and [Serializable] classes (and
    ///   stand-in classes) are deep-copied by the same rules; other classes keep the new
    ///   instance's default.
    /// </summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plainStructCache = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original is null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            var sourceGo = original as GameObject ?? (original as Component)?.gameObjectRef;
            if (sourceGo is null)
            {
                // ScriptableObject (or another asset object): a new instance with the fields copied.
                var copy = (Object)Lifecycle.CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.Enable();
                return copy;
            }

            var pairs = new List<(GameObject src, GameObject dst)>();
            var root = Build(sourceGo, null, map, pairs);
            root.name = sourceGo.name + "(Clone)";
            foreach (var (src, dst) in pairs)
                for (int i = 0; i < src.components.Count; i++)
                    CopyComponent(src.components[i], dst.components[i], map);

            // Placement: keep the original's local pose under a new parent, else its world pose.
            var rt = root.transform;
            var st = sourceGo.transform;
            bool keepLocal = parent is not null && !parent.destroyed && !worldStays;
            rt.localPositionValue = keepLocal ? st.localPositionValue : st.position;
            rt.localRotationValue = keepLocal ? st.localRotationValue : st.rotation;
            rt.localScaleValue = st.localScaleValue;
            if (parent is not null && !parent.destroyed) rt.SetParent(parent, worldStays, false);
            if (setPose)
            {
                rt.position = position;
                rt.rotation = rotation;
            }

            Lifecycle.Refresh(root); // Awake + OnEnable per component when active
            return (Object)map[original];
        }

        /// <summary>Creates the clone objects and components (no lifecycle yet), filling the map.</summary>
        static GameObject Build(GameObject src, GameObject parent, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            var dst = new GameObject(src.name);
            dst.activeSelfFlag = src.activeSelfFlag;
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;

            var srcT = src.transform;
            var dstT = dst.ReplaceTransform(srcT.GetType());
            dstT.localPositionValue = srcT.localPositionValue;
            dstT.localRotationValue = srcT.localRotationValue;
            dstT.localScaleValue = srcT.localScaleValue;
            map[srcT] = dstT;
            if (parent is not null)
            {
                dstT.parentRef = parent.transform;
                parent.transform.children.Add(dstT);
            }
            for (int i = 1; i < src.components.Count; i++)
            {
                var sc = src.components[i];
                var dc = (Component)Lifecycle.CreateInstance(sc.GetType());
                dst.Attach(dc);
                map[sc] = dc;
            }
            pairs.Add((src, dst));
            foreach (var child in srcT.children.ToArray()) Build(child.gameObjectRef, dst, map, pairs);
            return dst;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
            CopyFields(src, dst, map, 0);
        }

        static bool IsCoreBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(GameObject)
            || t == typeof(object) || t == typeof(ValueType);

        static bool IsDelegateLike(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsDelegateLike(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsDelegateLike(t.GetGenericArguments()[0]);
            return false;
        }

        static bool HasSerializeField(FieldInfo f) =>
            f.CustomAttributes.Any(a => a.AttributeType.Name == "SerializeField" || a.AttributeType.Name == "SerializeFieldAttribute");

        /// <summary>The fields Instantiate copies for a type, base levels included (core bases excluded).</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var level = type; level is not null && !IsCoreBase(level); level = level.BaseType)
            {
                bool standIn = level.Assembly == engine;
                foreach (var f in level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || IsDelegateLike(f.FieldType)) continue;
                    if (standIn || ((f.IsPublic || HasSerializeField(f)) && !f.IsInitOnly)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var value = CopyValue(f.GetValue(src), map, depth);
                if (!ReferenceEquals(value, Skip)) f.SetValue(dst, value);
            }
        }

        static bool IsSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        static bool IsSystemType(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace?.StartsWith("System") ?? false);

        /// <summary>Structs whose fields are all primitives/enums/such structs: copied as they are.</summary>
        static bool IsPlainStruct(Type t)
        {
            if (plainStructCache.TryGetValue(t, out var plain)) return plain;
            plainStructCache[t] = true; // guards recursion
            plain = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || (f.FieldType.IsValueType && IsPlainStruct(f.FieldType)));
            return plainStructCache[t] = plain;
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in this stub. Unity's serialization turns a null array, List
            // or [Serializable] class field into an empty or default-constructed instance in the
            // copy.
            if (value is null) return null;
            if (value is Object unityObject) return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (value is Delegate) return Skip;
            // Here a class instance reached twice within one clone stays shared in the copy.
            // Unity's plain serialization gives each field its own copy and keeps sharing only for
            // [SerializeReference] fields.
            if (!t.IsValueType && map.TryGetValue(value, out var done)) return done;
            if (depth > 10) return Skip;

            if (t.IsArray)
            {
                var source = (Array)value;
                var elementType = t.GetElementType();
                if (source.Rank != 1 || IsDelegateLike(elementType)) return Skip;
                var array = Array.CreateInstance(elementType, source.Length);
                map[value] = array;
                for (int i = 0; i < source.Length; i++)
                {
                    var e = CopyValue(source.GetValue(i), map, depth + 1);
                    if (!ReferenceEquals(e, Skip)) array.SetValue(e, i);
                }
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = t.GetGenericArguments()[0];
                if (IsDelegateLike(elementType)) return Skip;
                var list = (IList)Activator.CreateInstance(t);
                map[value] = list;
                foreach (var item in (IList)value)
                {
                    var e = CopyValue(item, map, depth + 1);
                    list.Add(ReferenceEquals(e, Skip) ? (elementType.IsValueType ? Activator.CreateInstance(elementType) : null) : e);
                }
                return list;
            }

            bool standIn = t.Assembly == engine;
            if (t.IsValueType)
            {
                // This stub copies System structs and structs made only of plain fields even
                // without [Serializable]. Unity copies a script's own struct only when it has that
                // attribute, and otherwise the clone keeps the default.
                if (IsSystemType(t) || IsPlainStruct(t)) return value;
                if (!standIn && !IsSerializable(t)) return Skip;
                var box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, box, map, depth + 1);
                return box;
            }
            if (IsSystemType(t)) return Skip;          // dictionaries, sets...: not serialized
            if (!standIn && !IsSerializable(t)) return Skip;
            var copy = Lifecycle.CreateInstance(t);
            map[value] = copy;
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
