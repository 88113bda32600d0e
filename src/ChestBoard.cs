/*
 * Puts a painted board on a chest's front. Each ChestBoard owns a child object holding the shared
 * box mesh, and Set then gives it a material, a world position and rotation, and a size in metres.
 * Paint caches materials by pixel size and, when a picture is drawn, by the icon and its
 * placement, so boards that look alike share one texture. Every material is a copy of the one made
 * by Wood.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LorsaVel.TIMS;

internal class ChestBoard
{
    /// <summary>The name of the board object, its mesh, texture and material.</summary>
    public const string Name = "TIMS board";
    /// <summary>A cube of length 1, as a mesh, shared between every chest that gets one.</summary>
    private static Mesh? _box;
    private static Material? _wood;
    /// <summary>
    /// Keyed by the strings Paint builds; an entry whose material has since been destroyed is drawn
    /// again.
    /// </summary>
    private static readonly Dictionary<string, Material> Paints = new();

    private readonly MeshRenderer _paint;

    /// <summary>Adds a blank board under the chest.</summary>
    public ChestBoard(Transform chest)
    {
        var board = new GameObject(Name, typeof(MeshFilter), typeof(MeshRenderer));
        // false keeps the zero local position and rotation, so the board sits at the chest's
        // origin until Set moves it.
        board.transform.SetParent(chest, false);
        _box = _box != null ? _box : Box();
        board.GetComponent<MeshFilter>().sharedMesh = _box;
        _paint = board.GetComponent<MeshRenderer>();
    }

    /// <summary>Show or hide the whole face, without disturbing what is on it.</summary>
    public void Show(bool show)
    {
        _paint.gameObject.SetActive(show);
    }

    /// <summary>Size it, point it, and put the paint on it.</summary>
    public void Set(BoardLayout layout, string icon, Picture picture, Vector3 front, Quaternion facing, float thick, Vector3 scale)
    {
        _paint.sharedMaterial = Paint(layout, icon, picture);
        _paint.transform.SetPositionAndRotation(front, facing);
        // Dividing by scale undoes a parent scaled by that much: for a scale of 2, a 1 by 0.5
        // metre board gets local scale 0.5 by 0.25.
        _paint.transform.localScale = new Vector3(layout.Size.x / scale.x, layout.Size.y / scale.y, thick / scale.z);
    }

    /// <summary>A cube of side 1 reaching back from its origin, without a back face. The front shows the whole texture, the sides a thin strip of its edge.</summary>
    private static Mesh Box()
    {
        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();
        // The back face, at z 1, is left out; the front faces -z and sits at z 0.
        var faces = new[] { Vector3.back, Vector3.left, Vector3.right, Vector3.up, Vector3.down };
        foreach (var normal in faces)
        {
            // Up would lie along the normal of the top and bottom faces, so those take forward.
            // The corners then go round each face in order, so triangles 0-1-2 and 0-2-3 cover it.
            var edge = normal.y != 0 ? Vector3.forward : Vector3.up;
            var across = Vector3.Cross(normal, edge);
            var first = vertices.Count;
            for (var corner = 0; corner < 4; corner++)
            {
                var along = corner < 2 ? -0.5f : 0.5f;
                var beside = corner == 1 || corner == 2 ? 0.5f : -0.5f;
                vertices.Add(new Vector3(0, 0, 0.5f) + normal * 0.5f + across * along + edge * beside);
                normals.Add(normal);
                uvs.Add(normal == Vector3.back ? new Vector2(along + 0.5f, beside + 0.5f) : new Vector2(0.005f, (normal.y != 0 ? along : beside) + 0.5f));
            }
            triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
        }

        var mesh = new Mesh { name = Name };
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>The paint for a board this size, drawn once and kept by everything that asks for one like it.</summary>
    private static Material Paint(BoardLayout layout, string icon, Picture picture)
    {
        var width = Pixels(layout.Size.x);
        var height = Pixels(layout.Size.y);
        // Icon size and offset are turned to pixels at the same 640 a metre, with the offset
        // measured from the texture's middle. Example: IconAt.x 0.1 on a 320-pixel board puts
        // center at 224.
        var art = Mathf.RoundToInt(layout.Icon * BoardPaint.PerMeter);
        var center = width / 2 + Mathf.RoundToInt(layout.IconAt.x * BoardPaint.PerMeter);
        var middle = height / 2 + Mathf.RoundToInt(layout.IconAt.y * BoardPaint.PerMeter);
        // Without a picture only the size matters, so such boards of one size share a single
        // material whatever their icon.
        var key = picture != null ? $"{width} {height} {art} {center} {middle} {icon}" : $"{width} {height}";
        if (!Paints.TryGetValue(key, out var material) || material == null)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, true) { name = Name };
            texture.filterMode = FilterMode.Trilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.anisoLevel = 8;
            texture.SetPixels32(BoardPaint.Paint(width, height, picture, art, center, middle));
            // Builds the mipmaps the trilinear filtering uses and drops the texture's readable
            // copy in memory.
            texture.Apply(true, true);
            Paints[key] = material = new Material(Wood()) { name = Name, mainTexture = texture };
        }
        return material;
    }

    /// <summary>The board size in pixels, at 640 a metre, in whole sets of 8 pixels and never fewer than 8.</summary>
    private static int Pixels(float meters) => Math.Max(8, Mathf.RoundToInt(meters * BoardPaint.PerMeter / 8f) * 8);

    /// <summary>The material boards are painted on, copied from the first Standard one of the game's Dandelion, or a plain sprite material if there is none.</summary>
    private static Material Wood()
    {
        if (_wood == null)
        {
            // With no ZNetScene the fallback material is made and, as _wood is then set, kept for
            // the rest of the run.
            var dandelion = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Dandelion") : null;
            var wood = dandelion == null ? null : dandelion.GetComponentsInChildren<Renderer>(true).SelectMany(part => part.sharedMaterials).FirstOrDefault(material => material != null && material.shader.name == "Standard");
            _wood = wood != null ? new Material(wood) : new Material(Shader.Find("Sprites/Default"));
            // Tint, tiling and offset are reset so the texture shows as painted, and zero
            // glossiness and metallic give a matte look.
            _wood.color = Color.white;
            _wood.mainTextureScale = Vector2.one;
            _wood.mainTextureOffset = Vector2.zero;
            _wood.SetFloat("_Glossiness", 0);
            _wood.SetFloat("_Metallic", 0);
            TimsPlugin.Log.LogInfo($"Chest boards are drawn with {_wood.shader.name} ({string.Join(" ", _wood.shaderKeywords)})");
        }
        return _wood;
    }
}
