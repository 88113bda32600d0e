// Stand-in for the Unity engine: Sprite, a rectangle of a texture with a pivot; its mesh is the
// rectangle's two triangles.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 centre = (rect.size / 2f - pivot) / pixelsPerUnit;
                return new Bounds(centre, size);
            }
        }

        public Vector2[] vertices
        {
            get
            {
                float l = -pivot.x / pixelsPerUnit;
                float b = -pivot.y / pixelsPerUnit;
                float r = (rect.width - pivot.x) / pixelsPerUnit;
                float t = (rect.height - pivot.y) / pixelsPerUnit;
                return new[] { new Vector2(l, t), new Vector2(r, t), new Vector2(r, b), new Vector2(l, b) };
            }
        }

        public Vector2[] uv
        {
            get
            {
                float w = texture.width;
                float h = texture.height;
                float l = rect.xMin / w, r = rect.xMax / w, b = rect.yMin / h, t = rect.yMax / h;
                return new[] { new Vector2(l, t), new Vector2(r, t), new Vector2(r, b), new Vector2(l, b) };
            }
        }

        public ushort[] triangles
        {
            get { return new ushort[] { 0, 1, 2, 2, 3, 0 }; }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        /// <summary>
        /// meshType and extrude are ignored, so the mesh is always the rectangle's quad; Unity's
        /// Tight mesh follows the sprite's opaque pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.border = border;
            return s;
        }
    }
}
