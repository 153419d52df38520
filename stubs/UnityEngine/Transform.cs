// A plain stand-in of the Unity engine: Transform, the parent/child hierarchy with local and world
// position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World = 0, Self = 1 }

public class Transform : Component, IEnumerable
{
    internal Vector3 m_localPosition;
    internal Quaternion m_localRotation = Quaternion.identity;
    internal Vector3 m_localScale = Vector3.one;
    [NonSerialized] internal Transform m_parent;
    [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();

    public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
    public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value.normalized; } }
    public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
    public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

    public Vector3 position
    {
        get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
        set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
    }
    public Quaternion rotation
    {
        get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
        set { m_localRotation = (m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value).normalized; }
    }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 lossyScale
    {
        get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
    }

    public Vector3 forward { get { return rotation * Vector3.forward; } }
    public Vector3 up { get { return rotation * Vector3.up; } }

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
            return m_parent == null ? local : m_parent.localToWorldMatrix * local;
        }
    }

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
        return m_parent == null ? v : m_parent.TransformPoint(v);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 local = m_parent == null ? p : m_parent.InverseTransformPoint(p);
        Vector3 v = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
        return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
    }
    static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
    public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
    public Vector3 TransformDirection(Vector3 v) { return rotation * v; }

    public void Translate(Vector3 translation, Space relativeTo)
    {
        position += relativeTo == Space.World ? translation : TransformDirection(translation);
    }

    public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
    public void Rotate(Vector3 eulers, Space relativeTo)
    {
        Quaternion q = Quaternion.Euler(eulers);
        if (relativeTo == Space.Self) localRotation = m_localRotation * q;
        else rotation = q * rotation;
    }

    public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        Vector3 d = worldPosition - position;
        if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
    }

    public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
    public void SetParent(Transform p) { SetParent(p, true); }
    public void SetParent(Transform p, bool worldPositionStays)
    {
        Check();
        if (p == m_parent) return;
        if (p is object && (p.m_destroyed || p.IsChildOf(this)))
        {
            if (p.m_destroyed) return;
            Debug.LogError("SetParent: a transform can't be parented under itself or its children");
            return;
        }
        bool wasActive = m_go.activeInHierarchy;
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        if (m_parent != null) m_parent.m_children.Remove(this);
        m_parent = p;
        if (p != null)
        {
            p.m_children.Add(this);
            World.SetKept(this, p.root.m_go.m_kept);
        }
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        World.ActivationChanged(m_go, wasActive);
    }

    public Transform root
    {
        get
        {
            Transform t = this;
            while (t.m_parent != null) t = t.m_parent;
            return t;
        }
    }
    public bool IsChildOf(Transform p)
    {
        for (Transform t = this; t != null; t = t.m_parent)
            if (t == p) return true;
        return false;
    }
    public int childCount { get { return m_children.Count; } }
    /// <summary>
    /// An index out of range throws the list's ArgumentOutOfRangeException in this stub. Unity
    /// throws its own UnityException for a transform child out of bounds.
    /// </summary>
    public Transform GetChild(int index) { return m_children[index]; }

    /// <summary>A child by name or slash path, inactive ones too; null if none.</summary>
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (string part in path.Split('/'))
        {
            Transform next = null;
            foreach (Transform c in t.m_children)
            {
                if (!c.m_destroyed && c.m_go.m_name == part) { next = c; break; }
            }
            if (next == null) return null;
            t = next;
        }
        return t;
    }
    public Transform FindChild(string path) { return Find(path); }

    /// <summary>Over a copy of the children, so callers may reparent while iterating.</summary>
    public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
}
