// Stand-in for the Unity engine: UnityEngine.Rendering vertex data descriptions (VertexAttribute,
// VertexAttributeFormat, IndexFormat, SubMeshDescriptor).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only five of Unity's attributes; TexCoord1 to TexCoord7, BlendWeight and BlendIndices are
    /// absent.
    /// </summary>
    public enum VertexAttribute
    {
        Position,
        Normal,
        Tangent,
        Color,
        TexCoord0
    }

    public enum VertexAttributeFormat
    {
        Float32,
        Float16,
        UNorm8,
        SNorm8,
        UNorm16,
        SNorm16,
        UInt8,
        SInt8,
        UInt16,
        SInt16,
        UInt32,
        SInt32
    }

    public enum IndexFormat
    {
        UInt16,
        UInt32
    }

    public struct SubMeshDescriptor
    {
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
            baseVertex = 0;
        }

        public int indexStart { get; set; }
        public int indexCount { get; set; }
        public MeshTopology topology { get; set; }
        public int baseVertex { get; set; }
    }
}
