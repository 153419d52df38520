// A plain stand-in of the Unity editor's asset database: CreateAsset remembers an object and its
// path, and SaveAssets writes each one remembered since the last save to that path, taken from the
// working directory as the editor takes it from the project folder. A mesh is written as text: its
// vertices, then its triangles.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace UnityEditor;

public static class AssetDatabase
{
    static readonly List<KeyValuePair<string, Object>> s_unsaved = new List<KeyValuePair<string, Object>>();

    public static void CreateAsset(Object asset, string path)
    {
        s_unsaved.Add(new KeyValuePair<string, Object>(path, asset));
    }

    public static void SaveAssets()
    {
        foreach (KeyValuePair<string, Object> entry in s_unsaved)
        {
            StringBuilder text = new StringBuilder();
            Mesh mesh = entry.Value as Mesh;
            if (mesh != null)
            {
                Vector3[] vertices = mesh.vertices;
                text.AppendLine("vertices " + vertices.Length);
                foreach (Vector3 v in vertices)
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", v.x, v.y, v.z));
                int[] triangles = mesh.triangles;
                text.AppendLine("triangles " + triangles.Length / 3);
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                    text.AppendLine(triangles[i] + " " + triangles[i + 1] + " " + triangles[i + 2]);
            }
            string file = Path.GetFullPath(entry.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text.ToString());
        }
        s_unsaved.Clear();
    }
}
