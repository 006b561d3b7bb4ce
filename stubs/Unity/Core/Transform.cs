// Stand-in of Unity (core: Transform): not the real engine; only what src/ uses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation, scale and the parent/child hierarchy. RectTransform (helper "ui")
    /// derives from it; GameObject.AddComponent&lt;RectTransform&gt;() swaps it in.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;

        protected Transform() { }

        // ---- hierarchy ----

        public Transform parent
        {
            get => parentRef;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true) => SetParent(parent, worldPositionStays, true);

        internal void SetParent(Transform newParent, bool worldPositionStays, bool refresh)
        {
            if (newParent is not null && newParent.destroyed) newParent = null;
            if (ReferenceEquals(newParent, parentRef)) return;
            if (newParent is not null && newParent.IsChildOf(this))
            {
                Debug.LogError("SetParent: cannot parent '" + name + "' under itself or one of its children.", this);
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;

            if (parentRef is not null)
            {
                // Leaving a hierarchy: the object stays in the scene its old root was in.
                var oldRoot = root.gameObjectRef;
                parentRef.children.Remove(this);
                gameObjectRef.ownScene = oldRoot.isPrefabRoot ? SceneManagement.SceneManager.creationScene : oldRoot.ownScene;
            }
            parentRef = newParent;
            if (newParent is not null) newParent.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                var ps = newParent is null ? Vector3.one : newParent.lossyScale;
                localScaleValue = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            if (refresh) Lifecycle.Refresh(gameObjectRef);
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index outside 0..childCount-1 throws the list's ArgumentOutOfRangeException here,
        /// whereas Unity throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentRef is not null) t = t.parentRef;
                return t;
            }
        }

        /// <summary>True when this is parent or lies below it.</summary>
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t.parentRef)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>Finds a direct child by name; "a/b" walks down a path.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in current.children)
                    if (c.name == part) { next = c; break; }
                if (next is null) return null;
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            if (parentRef is not null) return parentRef.children.IndexOf(this);
            int index = 0;
            var scene = gameObjectRef.ownScene;
            foreach (var go in Lifecycle.objects)
            {
                if (ReferenceEquals(go, gameObjectRef)) return index;
                if (!go.destroyed && go.transform.parentRef is null && go.ownScene == scene) index++;
            }
            return index;
        }

        /// <summary>Reorders among the siblings under the parent (no effect on root objects).</summary>
        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order in this stub, unlike Unity, where SetSiblingIndex also
            // reorders the root objects of a scene.
            if (parentRef is null) return;
            var list = parentRef.children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // ---- space ----

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 position
        {
            get => parentRef is null ? localPositionValue : parentRef.TransformPoint(localPositionValue);
            set => localPositionValue = parentRef is null ? value : parentRef.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRef is null ? localRotationValue : parentRef.rotation * localRotationValue;
            set => localRotationValue = parentRef is null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }

        /// <summary>Scale in world space (product of the scales up the chain; rotation skew ignored).</summary>
        public Vector3 lossyScale
        {
            get
            {
                if (parentRef is null) return localScaleValue;
                var p = parentRef.lossyScale;
                return new Vector3(p.x * localScaleValue.x, p.y * localScaleValue.y, p.z * localScaleValue.z);
            }
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        /// <summary>Local point of this transform to world space.</summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            var scaled = new Vector3(point.x * localScaleValue.x, point.y * localScaleValue.y, point.z * localScaleValue.z);
            var inParent = localRotationValue * scaled + localPositionValue;
            return parentRef is null ? inParent : parentRef.TransformPoint(inParent);
        }

        /// <summary>World point to this transform's local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = parentRef is null ? point : parentRef.InverseTransformPoint(point);
            var v = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }
}
