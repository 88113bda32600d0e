// Stand-in for the Unity engine: GraphicsBuffer, a copy of a mesh's bytes.
using System;

namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        private readonly byte[] m_data;

        internal GraphicsBuffer(int count, int stride, byte[] data)
        {
            this.count = count;
            this.stride = stride;
            m_data = data;
        }

        public int count { get; private set; }
        public int stride { get; private set; }

        public void GetData(Array data)
        {
            Buffer.BlockCopy(m_data, 0, data, 0, Math.Min(m_data.Length, Buffer.ByteLength(data)));
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose releases the GPU buffer.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
