// A stand-in for the Unity engine, written for this project: the transform hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentValue;
        private readonly List<Transform> children = new List<Transform>();

        /// <summary>A RectTransform that replaces this one takes its values and its place in the hierarchy.</summary>
        internal void TakeOver(Transform old)
        {
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentValue = this;
            old.children.Clear();
        }

        public Transform parent => parentValue;
        public int childCount => children.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException in this stub,
        /// whereas Unity throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        internal void Detach()
        {
            parentValue?.children.Remove(this);
            parentValue = null;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentValue) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.ActiveChanged(gameObject, wasActive);
        }

        private static float Div(float a, float b) => Mathf.Abs(b) < 1e-8f ? a : a / b;

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentValue) if (t == other) return true;
            return false;
        }

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotationValue = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue);
            set => localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale
        {
            get
            {
                // Multiplies the local scales axis by axis up the chain and ignores rotation,
                // unlike Unity, whose lossy scale under a rotated, scaled parent is taken from the
                // combined world matrix.
                Vector3 p = parentValue == null ? Vector3.one : parentValue.lossyScale;
                return new Vector3(p.x * localScaleValue.x, p.y * localScaleValue.y, p.z * localScaleValue.z);
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentValue == null ? local : parentValue.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    }
}
