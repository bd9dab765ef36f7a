// Stand-in for the Unity engine: meshes, renderers and their property blocks, kept as plain data
// that can be read back, since nothing is drawn here. Only what the sensor, the example and the
// tests call.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Color[] m_colors = new Color[0];
        private int[][] m_triangles = new int[0][];

        public Bounds bounds { get; set; }
        public Vector3[] vertices { get { return m_vertices; } }
        public Color[] colors { get { return m_colors; } }

        public int subMeshCount
        {
            get { return m_triangles.Length; }
            set { System.Array.Resize(ref m_triangles, value); }
        }

        public void MarkDynamic()
        {
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_colors = new Color[0];
            m_triangles = new int[0][];
        }

        public void SetVertices(List<Vector3> v)
        {
            m_vertices = v.ToArray();
        }

        /// <summary>Nothing here reads texture coordinates back, so they are not kept.</summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
        }

        public void SetColors(List<Color> c)
        {
            m_colors = c.ToArray();
        }

        /// <summary>
        /// calculateBounds is ignored, so bounds keep whatever was last set. Unity recomputes them
        /// from the vertices when it is true.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds)
        {
            m_triangles[submesh] = triangles.ToArray();
        }

        public int[] GetTriangles(int submesh)
        {
            return m_triangles[submesh] ?? new int[0];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

        public bool enabled = true;

        /// <summary>Fills the block with the values set on this renderer.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock block)
        {
            block.m_floats.Clear();
            foreach (var kv in m_floats) block.m_floats[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock block)
        {
            m_floats.Clear();
            foreach (var kv in block.m_floats) m_floats[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

        public void SetFloat(int id, float value)
        {
            m_floats[id] = value;
        }

        public float GetFloat(int id)
        {
            float v;
            return m_floats.TryGetValue(id, out v) ? v : 0f;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }
}
