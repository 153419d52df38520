// A plain stand-in of the Unity engine: rigidbodies that integrate forces and move their
// transforms, colliders as world-space axis-aligned boxes, trigger enter/exit messages, raycasts
// and layers.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Only Force and Impulse exist in this stub; Unity's ForceMode also has Acceleration and
/// VelocityChange.
/// </summary>
public enum ForceMode { Force = 0, Impulse = 1 }

public class Rigidbody : Component
{
    public Vector3 velocity { get; set; }
    public float mass { get; set; } = 1f;
    public float drag { get; set; }
    public bool useGravity { get; set; } = true;
    public bool isKinematic { get; set; }
    [NonSerialized] internal Vector3 m_acceleration;

    public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
    public void AddForce(Vector3 force, ForceMode mode)
    {
        float m = mass > 0f ? mass : 1f;
        switch (mode)
        {
            case ForceMode.Force: m_acceleration += force / m; break;
            case ForceMode.Impulse: velocity += force / m; break;
            default: velocity += force; break;
        }
    }

    internal void Integrate(float dt)
    {
        if (isKinematic) { m_acceleration = Vector3.zero; return; }
        Vector3 v = velocity + m_acceleration * dt;
        if (useGravity) v += Physics.gravity * dt;
        v *= Mathf.Clamp01(1f - drag * dt);
        velocity = v;
        m_acceleration = Vector3.zero;
        if (v != Vector3.zero) m_go.m_transform.position += v * dt;
    }
}

public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }

    public Rigidbody attachedRigidbody
    {
        get
        {
            for (Transform t = m_go.m_transform; t != null; t = t.m_parent)
            {
                Rigidbody rb = t.m_go.GetComponent<Rigidbody>();
                if (rb != null) return rb;
            }
            return null;
        }
    }

    /// <summary>The local box (center, size) before the transform; overridden per shape.</summary>
    internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }

    /// <summary>World-space axis-aligned bounds of the shape.</summary>
    public Bounds bounds { get { return WorldBounds(); } }

    internal virtual Bounds WorldBounds()
    {
        Transform t = m_go.m_transform;
        Bounds local = LocalBox();
        Vector3 c = local.center, e = local.extents;
        Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
        for (int i = 0; i < 8; i++)
            b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
        return b;
    }

    public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

    internal bool Live { get { return !m_destroyed && enabled && m_go.activeInHierarchy; } }
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override Bounds LocalBox() { return new Bounds(center, size); }
}

public class SphereCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;

    internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (radius * 2f)); }
    // A sphere stays a sphere when rotated: its box is the center plus the radius scaled by the largest axis.
    internal override Bounds WorldBounds()
    {
        Transform t = m_go.m_transform;
        Vector3 s = t.lossyScale;
        float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        return new Bounds(t.TransformPoint(center), Vector3.one * (r * 2f));
    }
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh { get; set; }
    internal override Bounds LocalBox() { return sharedMesh == null ? new Bounds(Vector3.zero, Vector3.zero) : sharedMesh.bounds; }
}

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider { get; set; }
}

public struct LayerMask
{
    static readonly string[] s_names = new string[32];
    static LayerMask()
    {
        s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast";
        s_names[4] = "Water"; s_names[5] = "UI";
        // The game's own layers.
        s_names[8] = "Spaceship";
    }

    public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }
}

public static class Physics
{
    public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

    // The trigger pairs that overlap now, by the two colliders' ids.
    static readonly Dictionary<long, Collider[]> s_touching = new Dictionary<long, Collider[]>();

    internal static void Clear() { s_touching.Clear(); gravity = new Vector3(0, -9.81f, 0); }

    /// <summary>One fixed step: move the bodies, then send trigger enter/exit for pairs that changed.</summary>
    internal static void Step(float dt)
    {
        // Bodies here only drift under forces, gravity and drag: solid colliders never push them
        // apart, and no OnCollisionEnter, OnCollisionExit or OnTriggerStay is sent. Unity resolves
        // contacts between solid colliders and sends those messages.
        foreach (Rigidbody rb in World.bodies.ToArray())
            if (!rb.m_destroyed && rb.m_go.activeInHierarchy) rb.Integrate(dt);

        List<Collider> live = new List<Collider>();
        foreach (Collider c in World.colliders)
            if (c.Live) live.Add(c);
        int n = live.Count;
        Bounds[] boxes = new Bounds[n];
        Rigidbody[] owners = new Rigidbody[n];
        for (int i = 0; i < n; i++)
        {
            boxes[i] = live[i].WorldBounds();
            owners[i] = live[i].attachedRigidbody;
        }
        int[] order = new int[n];
        for (int i = 0; i < n; i++) order[i] = i;
        float[] minX = new float[n];
        for (int i = 0; i < n; i++) minX[i] = boxes[i].min.x;
        Array.Sort((float[])minX.Clone(), order);

        HashSet<long> now = new HashSet<long>();
        List<Collider[]> entered = new List<Collider[]>(), exited = new List<Collider[]>();
        for (int i = 0; i < n; i++)
        {
            int a = order[i];
            float maxX = boxes[a].max.x;
            for (int j = i + 1; j < n; j++)
            {
                int b = order[j];
                if (minX[b] > maxX) break;
                Collider ca = live[a], cb = live[b];
                if (!ca.isTrigger && !cb.isTrigger) continue;
                // Colliders of one object, or of one rigidbody, never touch each other, as in Unity.
                if (ca.m_go == cb.m_go || (owners[a] != null && owners[a] == owners[b]) || !boxes[a].Intersects(boxes[b])) continue;
                long key = Key(ca, cb);
                now.Add(key);
                if (!s_touching.ContainsKey(key))
                {
                    Collider[] pair = { ca, cb };
                    s_touching[key] = pair;
                    entered.Add(pair);
                }
            }
        }
        foreach (KeyValuePair<long, Collider[]> kv in new List<KeyValuePair<long, Collider[]>>(s_touching))
        {
            if (now.Contains(kv.Key)) continue;
            s_touching.Remove(kv.Key);
            // A pair that ends because one side was disabled, deactivated or destroyed sends nothing, as in Unity.
            if (kv.Value[0].Live && kv.Value[1].Live) exited.Add(kv.Value);
        }
        foreach (Collider[] p in exited) { Send(p[0], p[1], false); Send(p[1], p[0], false); }
        foreach (Collider[] p in entered) { Send(p[0], p[1], true); Send(p[1], p[0], true); }
    }

    static long Key(Collider a, Collider b)
    {
        int x = Math.Min(a.m_id, b.m_id), y = Math.Max(a.m_id, b.m_id);
        return ((long)x << 32) | (uint)y;
    }

    /// <summary>To the scripts on self's object, and on its rigidbody's object when that is another.</summary>
    static void Send(Collider self, Collider other, bool enter)
    {
        if (self.m_destroyed) return;
        SendTo(self.m_go, other, enter);
        Rigidbody rb = self.attachedRigidbody;
        if (rb != null && rb.m_go != self.m_go) SendTo(rb.m_go, other, enter);
    }

    static void SendTo(GameObject go, Collider other, bool enter)
    {
        foreach (Component c in go.m_components.ToArray())
        {
            if (c is MonoBehaviour b && b.m_awoken && !b.m_destroyed)
                World.Call(b, enter ? b.m_msgs.OnTriggerEnter : b.m_msgs.OnTriggerExit, other);
        }
    }

    /// <summary>The nearest collider box on the masked layers that the ray enters within maxDistance.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = new RaycastHit();
        Vector3 d = direction.normalized;
        if (d == Vector3.zero) return false;
        float best = maxDistance;
        bool found = false;
        foreach (Collider c in World.colliders)
        {
            if (!c.Live || (layerMask & (1 << c.m_go.m_layer)) == 0) continue;
            // Every shape is hit as its world axis-aligned box, so a sphere or mesh is struck at
            // its box's face. Unity tests the real sphere or mesh surface.
            Bounds b = c.WorldBounds();
            float tmin = 0f, tmax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            bool miss = false;
            for (int i = 0; i < 3 && !miss; i++)
            {
                float o = origin[i], dir = d[i], lo = b.min[i], hi = b.max[i];
                if (Math.Abs(dir) < 1e-8f)
                {
                    if (o < lo || o > hi) miss = true;
                    continue;
                }
                float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; axis = i; sign = -Math.Sign(dir); }
                if (far < tmax) tmax = far;
                if (tmin > tmax) miss = true;
            }
            // A ray that starts inside a box does not hit it, as in Unity.
            if (miss || axis < 0 || tmin > best) continue;
            best = tmin;
            found = true;
            Vector3 normal = Vector3.zero;
            normal[axis] = sign;
            hitInfo = new RaycastHit { point = origin + d * tmin, normal = normal, distance = tmin, collider = c };
        }
        return found;
    }
}
