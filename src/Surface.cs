/*
 * Reads the triangles of a piece's drawn meshes into one coordinate space and measures them. When
 * a mesh is not CPU-readable, it copies positions and indices out of the GPU buffers instead.
 * Triangles yields a flat corner list, three entries per triangle. Outermost, Feel and Clear pass
 * that list to Depths, which rasterizes it onto a grid of cell centres facing along the away axis
 * and keeps the greatest signed depth in each cell. Outermost takes the single deepest cell, Feel
 * the deepest depth shared by a quarter of the samples, and Clear the longest run of flat rows,
 * while Extent and Around only bound corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS
{
	/// Reads the drawn meshes of a piece.
	internal static class Surface
	{
		/// <summary>
		/// Feel samples a 16 by 16 grid, so a quarter share is a window of 64 sorted depths, and
		/// that window must span no more than Flat.
		/// </summary>
		private const int Samples = 16;
		private const float Share = 0.25f;
		private const float Flat = 0.02f;

		/// <summary>
		/// Corners come back in the local frame of space, three consecutive entries per triangle in
		/// index order. Inactive filters count only when they are under always, and anything under
		/// except is dropped even when it is also under always. A mesh whose positions are in an
		/// unsupported format makes Read throw, and that exception leaves this method.
		/// </summary>
		public static List<Vector3> Triangles(Transform space, Transform part, Transform except, Transform always)
		{
			var corners = new List<Vector3>();
			foreach (var filter in part.GetComponentsInChildren<MeshFilter>(true))
				if ((filter.gameObject.activeInHierarchy || always != null && filter.transform.IsChildOf(always)) && IsDrawn(filter) && filter.sharedMesh != null)
				{
					if (except != null && filter.transform.IsChildOf(except)) continue;
					Read(filter.sharedMesh, out Vector3[] points, out int[] indices);
					// Carries mesh-local points to world space and then into the local frame of
					// space, so every mesh under part ends up in one shared frame.
					Matrix4x4 toPart = space.worldToLocalMatrix * filter.transform.localToWorldMatrix;
					for (int i = 0; i < points.Length; i++) points[i] = toPart.MultiplyPoint3x4(points[i]);
					corners.AddRange(indices.Select(index => points[index]));
				}
			return corners;
		}

		/// Corners only, to measure.
		public static Bounds? Extent(Transform space, Transform part)
		{
			var corners = new List<Vector3>();
			// Without the include-inactive flag, inactive children are skipped here, unlike in
			// Triangles.
			foreach (var filter in part.GetComponentsInChildren<MeshFilter>())
				if (IsDrawn(filter) && filter.sharedMesh != null)
				{
					var area = filter.sharedMesh.bounds;
					Matrix4x4 toPart = space.worldToLocalMatrix * filter.transform.localToWorldMatrix;
					// Bits 0, 1 and 2 of i choose the x, y and z sign, so the eight values of i
					// give the eight box corners. Transforming the corners rather than the box
					// keeps rotated boxes enclosed.
					for (int i = 0; i < 8; i++)
						corners.Add(toPart.MultiplyPoint3x4(area.center + Vector3.Scale(area.extents, new Vector3(
							(i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
				}
			return Around(corners);
		}

		/// A mesh named "TIMS board" is skipped, as are disabled and shadow-only renderers.
		private static bool IsDrawn(MeshFilter filter) => filter.name != ChestBoard.Name
			&& filter.TryGetComponent<MeshRenderer>(out var renderer) && renderer.enabled
			&& renderer.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;

		/// <summary>
		/// Returns the axis-aligned box over the points, or null for an empty list; a single point
		/// gives a zero-size box at that point.
		/// </summary>
		public static Bounds? Around(List<Vector3> corners)
		{
			if (corners.Count == 0) return null;
			Vector3 low = corners[0], high = corners[0];
			foreach (var at in corners) { low = Vector3.Min(low, at); high = Vector3.Max(high, at); }
			return new Bounds((low + high) / 2f, high - low);
		}

		/// Deepest surface in a window, or nothing when the window has no surface in it.
		public static float? Outermost(List<Vector3> corners, Vector3 away, Vector3 middle, float wide, float tall)
		{
			// A nonzero x in away makes x the depth axis and z the across axis; otherwise z is
			// depth and x is across. The sign of that away component flips depth so that larger
			// values lie further along away.
			bool alongX = away.x != 0;
			float deepest = Depths(corners, alongX, alongX ? away.x : away.z,
				(alongX ? middle.z : middle.x) - wide / 2f, middle.y - tall / 2f,
				wide, tall, 48, 48).Max();
			// Depths leaves uncovered cells at negative infinity, so the maximum stays there only
			// when no triangle covered any of the 48 by 48 cell centres.
			return float.IsNegativeInfinity(deepest) ? (float?)null : deepest;
		}

		/// The deepest depth that a quarter of all samples share within a flat margin, or nothing when none do.
		public static float? Feel(List<Vector3> corners, Vector3 away, Vector3 middle, float size)
		{
			bool alongX = away.x != 0;
			float sign = alongX ? away.x : away.z;
			float wide = size, tall = size, start = (alongX ? middle.z : middle.x) - wide / 2f, bottom = middle.y - tall / 2f;

			float[] cell = Depths(corners, alongX, sign, start, bottom, wide, tall, Samples, Samples);
			// Covered depths are sorted deepest first, and the first run of window values spanning
			// at most Flat is returned by its first value. With 256 cells the window is 64, so
			// fewer than 64 covered cells give null. For example, with sorted depths 0.50 followed
			// by 64 values from 0.31 down to 0.30, i=0 spans 0.20 and fails, while i=1 spans 0.01
			// and returns 0.31.
			var filled = cell.Where(depth => !float.IsNegativeInfinity(depth)).OrderByDescending(depth => depth).ToArray();
			int window = (int)(cell.Length * Share);
			for (int i = 0; i + window <= filled.Length; i++)
				if (filled[i] - filled[i + window - 1] <= Flat) return filled[i];
			return null;
		}

		/// <summary>
		/// Bottom and Top are heights in the frame of the corners, Depth is signed along away, and
		/// Lean is the change in depth per unit of height.
		/// </summary>
		public class Band { public float Bottom, Top, Depth, Lean; }

		/// The longest run of flat rows, with its lean and its depth.
		public static Band Clear(List<Vector3> corners, Vector3 away, Vector3 middle, float wide, float bottom, float top)
		{
			bool alongX = away.x != 0;
			// Sixty-four rows split the height, so step is the height of one row; 24 columns run
			// across.
			float step = (top - bottom) / 64;
			float[] cell = Depths(corners, alongX, alongX ? away.x : away.z,
				(alongX ? middle.z : middle.x) - wide / 2f, bottom, wide, top - bottom, 24, 64);
			var level = new float?[64];
			for (int row = 0; row < 64; row++)
			{
				var filled = cell.Skip(row * 24).Take(24).Where(depth => !float.IsNegativeInfinity(depth)).OrderBy(depth => depth).ToArray();
				// A row counts as flat when at least 20 of its 24 cells are covered (20 ≥ 19.2)
				// and its deepest cell lies no more than 0.025 beyond the median. The median is
				// taken at Length/2, which is the upper median for even counts, and it becomes the
				// level of the row.
				if (filled.Length >= 24 * 0.8f && filled[filled.Length - 1] - filled[filled.Length / 2] <= 0.025f) level[row] = filled[filled.Length / 2];
			}

			int start = 0, best = 0, found = 0;
			for (int row = 0; row < 64; row++)
			{
				// A run restarts at row 0, at any row without a level, or where the level jumps
				// more than one row height from the row below. Because the comparison is strictly
				// greater, the lowest of several equally long runs is kept.
				if (level[row] == null || row == 0 || level[row - 1] == null || Math.Abs(level[row].Value - level[row - 1].Value) > step * 1)
					start = row;
				if (level[row] != null && row - start + 1 > found) { found = row - start + 1; best = start; }
			}
			// Fewer than two rows leave no slope to measure.
			if (found < 2) return null;

			// Lean is the change in level per unit of height between the end rows of the run.
			// Depth removes the lean from each row's level at its centre height, (i + 0.5) * step
			// above the band's bottom, and keeps the largest result. For example, bottom 0 and top
			// 6.4 give step 0.1, and a run over rows 10 to 14 with levels 1.00 to 1.04 gives lean
			// 0.1, Depth 0.995, Bottom 1.0 and Top 1.5.
			float lean = (level[best + found - 1].Value - level[best].Value) / ((found - 1) * step);
			return new Band
			{
				Bottom = bottom + best * step, Top = bottom + (best + found) * step, Lean = lean,
				Depth = Enumerable.Range(0, found).Max(i => level[best + i].Value - lean * (i + 0.5f) * step)
			};
		}

		/// The deepest depth in every pixel.
		private static float[] Depths(List<Vector3> corners, bool alongX, float sign, float left, float bottom, float wide, float tall, int columns, int rows)
		{
			// Cells are stored row-major starting from the bottom-left, each sampled at its
			// centre, and negative infinity marks a cell that no triangle covers.
			float cellWide = wide / columns, cellTall = tall / rows;
			var depths = new float[columns * rows];
			for (int i = 0; i < depths.Length; i++) depths[i] = float.NegativeInfinity;

			// Corners are taken three at a time, and a trailing one or two are ignored.
			for (int at = 0; at + 2 < corners.Count; at += 3)
			{
				Vector3 one = Flatten(corners[at], alongX, sign), two = Flatten(corners[at + 1], alongX, sign), three = Flatten(corners[at + 2], alongX, sign);
				// This is twice the signed area in the flattened plane. A near-zero value means an
				// edge-on triangle that covers no centre and would divide by zero below.
				float area = (two.x - one.x) * (three.y - one.y) - (three.x - one.x) * (two.y - one.y);
				if (Math.Abs(area) < 1e-10f) continue;
				// Only cells whose centres can fall in the triangle's bounding box are visited.
				// Subtracting half a cell turns a coordinate into a centre index, floor and
				// ceiling widen the range by at most one cell, and the result is clamped to the
				// grid.
				int firstColumn = Math.Max(0, (int)Math.Floor((Math.Min(one.x, Math.Min(two.x, three.x)) - left) / cellWide - 0.5f));
				int lastColumn = Math.Min(columns - 1, (int)Math.Ceiling((Math.Max(one.x, Math.Max(two.x, three.x)) - left) / cellWide - 0.5f));
				int firstRow = Math.Max(0, (int)Math.Floor((Math.Min(one.y, Math.Min(two.y, three.y)) - bottom) / cellTall - 0.5f));
				int lastRow = Math.Min(rows - 1, (int)Math.Ceiling((Math.Max(one.y, Math.Max(two.y, three.y)) - bottom) / cellTall - 0.5f));
				for (int row = firstRow; row <= lastRow; row++)
					for (int column = firstColumn; column <= lastColumn; column++)
					{
						float sampleX = left + (column + 0.5f) * cellWide, sampleY = bottom + (row + 0.5f) * cellTall;
						// twoWeight and threeWeight are the barycentric weights of two and three.
						// Dividing by the signed area makes the inside test hold for either winding,
						// and a centre lying on an edge counts as inside.
						float twoWeight = ((sampleX - one.x) * (three.y - one.y) - (three.x - one.x) * (sampleY - one.y)) / area;
						float threeWeight = ((two.x - one.x) * (sampleY - one.y) - (sampleX - one.x) * (two.y - one.y)) / area;
						if (twoWeight < 0 || threeWeight < 0 || twoWeight + threeWeight > 1) continue;
						float z = one.z + twoWeight * (two.z - one.z) + threeWeight * (three.z - one.z);
						int index = row * columns + column;
						// Where triangles overlap, the cell keeps the greatest depth, which is the
						// surface furthest along away.
						depths[index] = Math.Max(depths[index], z);
					}
			}
			return depths;
		}

		/// <summary>
		/// Maps a point to (across, height, signed depth) for the chosen depth axis.
		/// </summary>
		private static Vector3 Flatten(Vector3 at, bool alongX, float sign) => alongX ? new Vector3(at.z, at.y, at.x * sign) : new Vector3(at.x, at.y, at.z * sign);

		/// Meshes that are not readable have their corners read from the GPU buffers.
		private static void Read(Mesh mesh, out Vector3[] points, out int[] indices)
		{
			if (mesh.isReadable) { points = mesh.vertices; indices = mesh.triangles; return; }

			// Positions may sit in any vertex stream at a byte offset, and each vertex occupies
			// stride bytes of that stream, so vertex i starts at i * stride + start.
			int stream = mesh.GetVertexAttributeStream(UnityEngine.Rendering.VertexAttribute.Position);
			int start = mesh.GetVertexAttributeOffset(UnityEngine.Rendering.VertexAttribute.Position);
			var format = mesh.GetVertexAttributeFormat(UnityEngine.Rendering.VertexAttribute.Position);
			// Only 32-bit and 16-bit float positions are decoded; any other format throws.
			if (format != UnityEngine.Rendering.VertexAttributeFormat.Float32 && format != UnityEngine.Rendering.VertexAttributeFormat.Float16)
				throw new NotSupportedException($"{mesh.name} keeps its points as {format}");

			byte[] data;
			// Each GPU buffer is disposed once its bytes are copied, and data is then reused for
			// the index bytes.
			using (var buffer = mesh.GetVertexBuffer(stream))
			{
				int stride = buffer.stride;
				data = new byte[buffer.count * stride];
				buffer.GetData(data);
				points = new Vector3[mesh.vertexCount];
				for (int i = 0; i < points.Length; i++)
				{
					int at = i * stride + start;
					points[i] = format == UnityEngine.Rendering.VertexAttributeFormat.Float32
						? new Vector3(BitConverter.ToSingle(data, at), BitConverter.ToSingle(data, at + 4), BitConverter.ToSingle(data, at + 8))
						: new Vector3(Mathf.HalfToFloat(BitConverter.ToUInt16(data, at)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, at + 2)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, at + 4)));
				}
			}

			using (var buffer = mesh.GetIndexBuffer())
			{
				data = new byte[buffer.count * buffer.stride];
				buffer.GetData(data);
			}
			// Indices take two bytes each for UInt16 and four otherwise. Sub-meshes without
			// triangle topology are skipped, and baseVertex is added so each index refers into the
			// whole vertex array.
			bool bits16 = mesh.indexFormat == UnityEngine.Rendering.IndexFormat.UInt16;
			var all = new List<int>();
			for (int sub = 0; sub < mesh.subMeshCount; sub++)
			{
				var part = mesh.GetSubMesh(sub);
				if (part.topology != MeshTopology.Triangles) continue;
				for (int at = part.indexStart; at < part.indexStart + part.indexCount; at++)
					all.Add(part.baseVertex + (bits16 ? BitConverter.ToUInt16(data, at * 2) : BitConverter.ToInt32(data, at * 4)));
			}
			indices = all.ToArray();
		}
	}
}
