// Stand-in for the Unity engine: Mesh, holding vertices, normals, uvs and triangles (one
// triangle sub-mesh); bounds follow RecalculateBounds. Always readable.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private int[] m_triangles = new int[0];

        public bool isReadable { get { return true; } }
        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_vertices.Length; } }
        public int subMeshCount { get { return 1; } }
        /// <summary>
        /// Defaults to UInt32 here, where a new Unity mesh starts at UInt16.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt32;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = (Vector2[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            set { m_triangles = (int[])value.Clone(); }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_vertices = inVertices.ToArray();
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            m_normals = inNormals.ToArray();
        }

        /// <summary>
        /// Only channel 0 is kept here and other channels are dropped, where Unity stores them as
        /// further UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                m_uv = uvs.ToArray();
            }
        }

        /// <summary>
        /// The submesh argument is ignored and the list replaces the single triangle set, where
        /// Unity sets the triangles of the given sub-mesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            m_triangles = triangles.ToArray();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>
        /// The index is ignored and the descriptor always covers every triangle index, where Unity
        /// describes the sub-mesh asked for.
        /// </summary>
        public SubMeshDescriptor GetSubMesh(int index)
        {
            return new SubMeshDescriptor(0, m_triangles.Length, MeshTopology.Triangles);
        }

        // The GPU-buffer path is only taken for meshes that are not readable, which never happens
        // here; these answer from the arrays held.
        public int GetVertexAttributeStream(VertexAttribute attr)
        {
            return 0;
        }

        public int GetVertexAttributeOffset(VertexAttribute attr)
        {
            return 0;
        }

        public VertexAttributeFormat GetVertexAttributeFormat(VertexAttribute attr)
        {
            return VertexAttributeFormat.Float32;
        }

        public GraphicsBuffer GetVertexBuffer(int index)
        {
            byte[] data = new byte[m_vertices.Length * 12];
            for (int i = 0; i < m_vertices.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(m_vertices[i].x), 0, data, i * 12, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(m_vertices[i].y), 0, data, i * 12 + 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(m_vertices[i].z), 0, data, i * 12 + 8, 4);
            }
            return new GraphicsBuffer(m_vertices.Length, 12, data);
        }

        public GraphicsBuffer GetIndexBuffer()
        {
            byte[] data = new byte[m_triangles.Length * 4];
            Buffer.BlockCopy(m_triangles, 0, data, 0, data.Length);
            return new GraphicsBuffer(m_triangles.Length, 4, data);
        }

        internal override Object CloneAsset()
        {
            Mesh copy = (Mesh)base.CloneAsset();
            copy.m_vertices = (Vector3[])m_vertices.Clone();
            copy.m_normals = (Vector3[])m_normals.Clone();
            copy.m_uv = (Vector2[])m_uv.Clone();
            copy.m_triangles = (int[])m_triangles.Clone();
            return copy;
        }
    }
}
