// A plain stand-in of the Unity engine: renderers, materials, meshes, textures, sprites, particle
// systems, animators, animations, cameras and the screen. Nothing is drawn; each keeps what it is told.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Texture : Object { }

public class Texture2D : Texture { }

public sealed class Sprite : Object { }

public class TextAsset : Object
{
    public string text { get; internal set; }
    public override string ToString() { return text; }
}

public sealed class Shader : Object
{
    /// <summary>
    /// Any name gives a new shader in this stub, unlike Unity, which returns null for a shader it
    /// can't find.
    /// </summary>
    public static Shader Find(string name) { return new Shader { m_name = name }; }
}

public class Material : Object
{
    readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
    readonly HashSet<string> m_keywords = new HashSet<string>();

    public Material(Shader shader) { this.shader = shader; m_name = shader == null ? "" : shader.name; }
    public Material(Material source)
    {
        shader = source.shader;
        m_name = source.m_name;
        renderQueue = source.renderQueue;
        m_props = new Dictionary<string, object>(source.m_props);
        m_keywords = new HashSet<string>(source.m_keywords);
    }

    public Shader shader { get; set; }
    public int renderQueue { get; set; } = 2000;

    T Get<T>(string name, T fallback) { object v; return m_props.TryGetValue(name, out v) && v is T t ? t : fallback; }

    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
    public void SetColor(string name, Color value) { m_props[name] = value; }
    public Color GetColor(string name) { return Get(name, Color.white); }
    public void SetTexture(string name, Texture value) { m_props[name] = value; }
    public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    public void SetFloat(string name, float value) { m_props[name] = value; }
    public void SetInt(string name, int value) { m_props[name] = (float)value; }
    public int GetInt(string name) { return (int)Get(name, 0f); }
    public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
    public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get; set; }
    [NonSerialized] bool m_ownMaterial;

    /// <summary>The renderer's own copy of its material, made on the first read.</summary>
    public Material material
    {
        get
        {
            if (!m_ownMaterial)
            {
                Material copy = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
                copy.m_name = (sharedMaterial == null ? "Default-Material" : sharedMaterial.m_name) + " (Instance)";
                sharedMaterial = copy;
                m_ownMaterial = true;
            }
            return sharedMaterial;
        }
        set { sharedMaterial = value; m_ownMaterial = true; }
    }
}

public class MeshRenderer : Renderer { }

public sealed class Mesh : Object
{
    Vector3[] m_vertices = new Vector3[0];
    int[] m_triangles = new int[0];

    public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
    public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = value == null ? new int[0] : (int[])value.Clone(); } }

    public Bounds bounds
    {
        get
        {
            if (m_vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            return b;
        }
    }

    internal Mesh Copy()
    {
        return new Mesh { m_name = m_name, m_vertices = (Vector3[])m_vertices.Clone(), m_triangles = (int[])m_triangles.Clone() };
    }

    /// <summary>Every instance's vertices moved by its matrix, in one mesh; instances without a mesh are skipped.</summary>
    public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
    public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
    {
        // mergeSubMeshes is ignored in this stub and the result is always one triangle list. Unity
        // keeps a submesh per instance when it is false.
        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        foreach (CombineInstance ci in combine)
        {
            if (ci.mesh == null) continue;
            int offset = verts.Count;
            foreach (Vector3 v in ci.mesh.m_vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
            foreach (int i in ci.mesh.m_triangles) tris.Add(i + offset);
        }
        m_vertices = verts.ToArray();
        m_triangles = tris.ToArray();
    }
}

public struct CombineInstance
{
    public Mesh mesh { get; set; }
    public Matrix4x4 transform { get; set; }
}

public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
    [NonSerialized] bool m_ownMesh;

    /// <summary>The filter's own mesh: the one it was given, else a copy of the shared one made on first read.</summary>
    public Mesh mesh
    {
        get
        {
            if (!m_ownMesh)
            {
                sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
                m_ownMesh = true;
            }
            return sharedMesh;
        }
        set { sharedMesh = value; m_ownMesh = true; }
    }
}

public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

public class ParticleSystem : Component
{
    public float startSize { get; set; } = 1f;
    public float startRotation { get; set; }
    public Color startColor { get; set; } = Color.white;
    [NonSerialized] bool m_playing;

    public bool isPlaying { get { return m_playing; } }

    ParticleSystem[] Tree(bool withChildren)
    {
        return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
    public void Play() { Play(true); }
    public void Play(bool withChildren) { foreach (ParticleSystem p in Tree(withChildren)) p.m_playing = true; }
    public void Stop() { Stop(true); }
    public void Stop(bool withChildren) { foreach (ParticleSystem p in Tree(withChildren)) p.m_playing = false; }
    /// <summary>There are no particles to clear.</summary>
    public void Clear() { }
}

public class Animator : Behaviour
{
    readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
    /// <summary>The state last given to Play.</summary>
    public string currentState { get; private set; }

    /// <summary>
    /// Any name is stored in this stub. Unity's Animator only sets parameters defined in its
    /// controller and logs a warning for others.
    /// </summary>
    public void SetBool(string name, bool value) { m_params[name] = value; }
    public bool GetBool(string name) { object value; return m_params.TryGetValue(name, out value) && (bool)value; }
    public void SetFloat(string name, float value) { m_params[name] = value; }
    public void Play(string stateName) { currentState = stateName; }
}

public class Animation : Behaviour
{
    /// <summary>The clip last given to Play.</summary>
    public string playing { get; private set; }
    /// <summary>
    /// True for any name in this stub, unlike Unity, which returns false when the animation has no
    /// clip by that name.
    /// </summary>
    public bool Play(string animation) { playing = animation; return true; }
}

public static class Screen
{
    /// <summary>
    /// Fixed at 1280 by 720 unless internal code sets them. Unity reports the real window or
    /// display size.
    /// </summary>
    public static int width { get; internal set; } = 1280;
    public static int height { get; internal set; } = 720;
}

public class Camera : Behaviour
{
    public float fieldOfView { get; set; } = 60f;
    public float aspect { get { return Screen.height == 0 ? 1f : Screen.width / (float)Screen.height; } }

    /// <summary>The first enabled, active camera tagged MainCamera.</summary>
    public static Camera main
    {
        get
        {
            foreach (Camera c in World.cameras)
                if (!c.m_destroyed && c.enabled && c.m_go.m_tag == "MainCamera" && c.m_go.activeInHierarchy) return c;
            return null;
        }
    }

    /// <summary>Screen pixels (origin bottom left) and z, the distance in front of the camera, to world space.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        float hh = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z, hw = hh * aspect;
        float vx = Screen.width == 0 ? 0 : p.x / Screen.width * 2f - 1f, vy = Screen.height == 0 ? 0 : p.y / Screen.height * 2f - 1f;
        Transform t = transform;
        return t.position + t.rotation * new Vector3(vx * hw, vy * hh, p.z);
    }
}
