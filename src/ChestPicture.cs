/*
 * Draws a sprite on a chest as a flat, two-sided mesh held by a child object, and keeps one mesh
 * and one material per sprite in static caches that every instance shares. Set looks up or builds
 * both, and Show turns the object on or off. The shader is chosen and logged the first time a
 * material is built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS
{
    internal class ChestPicture
    {
        public const string Name = "TIMS icon";

        public ChestPicture(Transform chest)
        {
            var canvas = new GameObject(Name, typeof(MeshFilter), typeof(MeshRenderer));
            // Passing false keeps the local placement, so the picture starts at the chest's origin
            // until moved through Transform.
            canvas.transform.SetParent(chest, false);
            _shape = canvas.GetComponent<MeshFilter>();
            _paint = canvas.GetComponent<MeshRenderer>();
            _paint.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        public Transform Transform => _shape.transform;

        public void Show(bool show) => _shape.gameObject.SetActive(show);

        public void Set(Sprite sprite)
        {
            // Both caches are filled together, so a hit in Shapes means Paints has the sprite too.
            if (!Shapes.TryGetValue(sprite, out var shape))
            {
                Shapes[sprite] = shape = Shape(sprite);
                Paints[sprite] = Paint(sprite);
            }
            _shape.sharedMesh = shape;
            _paint.sharedMaterial = Paints[sprite];
        }

        private static readonly Dictionary<Sprite, Mesh> Shapes = new Dictionary<Sprite, Mesh>();

        private static Mesh Shape(Sprite sprite)
        {
            // The reversed copy flips every triangle's winding, which adds back faces. For
            // example, indices [0,1,2,2,3,0] gain 0,3,2 and 2,1,0.
            var triangles = sprite.triangles.Select(corner => (int)corner).ToArray();
            var mesh = new Mesh
            {
                name = Name,
                vertices = sprite.vertices.Select(corner => (Vector3)corner).ToArray(),
                uv = sprite.uv,
                normals = sprite.vertices.Select(_ => Vector3.back).ToArray(),
                triangles = triangles.Concat(triangles.Reverse()).ToArray(),
            };
            mesh.RecalculateBounds();
            return mesh;
        }

        private static readonly Dictionary<Sprite, Material> Paints = new Dictionary<Sprite, Material>();

        private static Shader _shader;

        private static Material Paint(Sprite sprite)
        {
            if (_shader == null)
            {
                // First throws if neither shader is found and supported.
                _shader = new[] { "Standard", "Sprites/Default" }
                    .Select(Shader.Find)
                    .First(shader => shader != null && shader.isSupported);
                TimsPlugin.Log.LogInfo("Chest icons are drawn with " + _shader.name);
            }
            var paint = new Material(_shader)
            {
                name = Name,
                mainTexture = sprite.texture,
            };
            // These are the Standard shader's cutout settings: mode 1, alpha-test queue 2450, and
            // texels below 0.4 alpha are discarded.
            paint.EnableKeyword("_ALPHATEST_ON");
            paint.SetOverrideTag("RenderType", "TransparentCutout");
            paint.renderQueue = 2450;
            paint.SetFloat("_Mode", 1);
            paint.SetFloat("_Cutoff", 0.4f);
            paint.SetFloat("_Glossiness", 0);
            paint.SetFloat("_Metallic", 0);
            return paint;
        }


        private readonly MeshFilter _shape;

        private readonly MeshRenderer _paint;
    }
}
