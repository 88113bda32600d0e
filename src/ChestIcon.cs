/*
 * A Harmony postfix on Container.Awake adds this component to each container that has an inventory
 * and that ChestLabel allows. Check reads the icon, side and name from the chest's saved data and
 * makes the board and sign when they are first needed. It calls Place only when what is shown, or
 * the piece's measured shape, has changed. Place sends carts to PlaceOnCart and measures other
 * pieces for a clear face, and both paths end in Show. Costly measurements are cached in static
 * dictionaries keyed by piece kind, so all pieces of one kind share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // Gives anything which carries items a board on an outside face showing
    // its icon and, where one is set, its name. The front is the way the lid
    // opens where there is one, and the board is shown only while the camera
    // is near.
    internal class ChestIcon : MonoBehaviour
    {
        /// <summary>
        /// The board shows only while the camera is closer than FarthestSeen. Show is handed a
        /// point Thin out from the face and a thickness of Thin plus Sunk, which is Sunk more than
        /// that gap.
        /// </summary>
        private const float FarthestSeen = 25f;
        private const float Thin = 0.02f;
        private const float Sunk = 0.005f;

        // How far out a face is measured for a board of a given size.
        private struct Depth
        {
            // Where its outermost surface is.
            public float Outermost;
            // Where a board resting against it would sit.
            public float Resting;
        }

        /// <summary>
        /// Static caches shared by every piece: bodies are keyed by kind, bands by kind and side,
        /// and depths by kind, side and rounded board size.
        /// </summary>
        private static readonly Dictionary<string, Depth> Measured = new Dictionary<string, Depth>();
        private static readonly Dictionary<string, Surface.Band> Bands = new Dictionary<string, Surface.Band>();
        private static readonly Dictionary<string, Bounds> Bodies = new Dictionary<string, Bounds>();

        /// <summary>
        /// Child objects with these names, when present and measurable, stand for the whole piece
        /// in LooksDifferent and Shape.
        /// </summary>
        private static readonly string[] Boxes = { "DSM_OpenBarrel", "DSM_RenderOnlyCrate" };

        [HarmonyPatch(typeof(Container), "Awake")]
        private static class Container_Awake
        {
            private static void Postfix(Container __instance)
            {
                if (__instance.GetInventory() != null && ChestLabel.CanShowIcon(__instance))
                {
                    __instance.gameObject.AddComponent<ChestIcon>();
                }
            }
        }

        // On a cart the bed is found by casting rays at it, and the board
        // goes on the face of its longest even run.
        private void PlaceOnCart(Vagon cart)
        {
            Transform carriage = cart.transform;

            // Derived from where the cart is pulled from.
            Vector3 pointing = cart.m_attachPoint != null
                ? carriage.InverseTransformPoint(cart.m_attachPoint.position)
                : Vector3.forward;
            // The pull direction is snapped to its larger horizontal axis, so an attach point at
            // (0.3, 0, -2) gives (0, 0, -1) before the chosen side turns it.
            Vector3 local = Mathf.Abs(pointing.x) > Mathf.Abs(pointing.z)
                ? new Vector3(Mathf.Sign(pointing.x), 0f, 0f)
                : new Vector3(0f, 0f, Mathf.Sign(pointing.z));
            Vector3 forward = carriage.TransformDirection(Facing(local, _side));

            Vector3 along = transform.position;

            // The cart's own solid colliders, leaving out this chest, the
            // snow walker and whatever shows its load.
            List<Collider> bed = cart.GetComponentsInChildren<Collider>()
                .Where(part => !part.isTrigger &&
                    part != cart.m_slipperyCollider &&
                    !part.transform.IsChildOf(transform) &&
                    !IsUnder(part, cart.m_deepSnowWalkObj) &&
                    !cart.m_loadVis.Any(load => IsUnder(part, load.m_gameobject)))
                .ToList();

            // How far out the cart reaches at every height.
            var reach = new List<Vector2>();
            // Heights run from -1.5 to 1.5 in steps of 0.04, which is about 76 rays around the
            // chest's own position.
            for (float height = -1.5f; height <= 1.5f; height += 0.04f)
            {
                // Each ray starts 4 out along forward and points back, so a nearest hit at
                // distance d means the cart reaches 4 - d out. Heights with no hit are left out.
                Ray beam = new Ray(along + carriage.up * height + forward * 4f, -forward);
                float nearest = float.MaxValue;
                foreach (Collider part in bed)
                {
                    RaycastHit hit;
                    if (part.Raycast(beam, out hit, 4f))
                    {
                        nearest = Mathf.Min(nearest, hit.distance);
                    }
                }

                if (nearest < float.MaxValue)
                {
                    reach.Add(new Vector2(height, 4f - nearest));
                }
            }

            // These are used when no ray hits: centred on the chest, 0.5 out and 0.35 tall.
            float sideways = 0f;
            float depth = 0.5f;
            float tall = 0.35f;

            if (reach.Count > 0)
            {
                // The heights reaching about as far as the most others do.
                List<Vector2> bedplanks = reach
                    .Select(at => reach.Where(other => Mathf.Abs(other.y - at.y) < 0.08f).ToList())
                    .OrderByDescending(group => group.Count)
                    .First();

                // The board is centred between the group's lowest and highest heights and sits at
                // its farthest reach. Its height is 0.04 per sample, so 10 samples give 0.4.
                sideways = (bedplanks.Min(at => at.x) + bedplanks.Max(at => at.x)) / 2f;
                depth = bedplanks.Max(at => at.y);
                tall = bedplanks.Count * 0.04f;
            }

            Show(Arrange(0.9f, tall), along + carriage.up * sideways + forward * (depth + Thin), forward, carriage.up,
                Thin + Sunk, Vector3.one * transform.lossyScale.x);
        }

        private static bool IsUnder(Collider part, GameObject parent)
        {
            return parent != null && part.transform.IsChildOf(parent.transform);
        }

        // Pieces whose lid does not open toward their front.
        private static readonly Dictionary<string, ChestSide> Misleading =
            new Dictionary<string, ChestSide>
            {
                { "piece_chest_grausten", ChestSide.Left },
                { "piece_chest_warderobe", ChestSide.Left }
            };

        // Which way it faces.
        private UnityEngine.Vector3 Front()
        {
            Vector3 guessed = GuessFront();
            ChestSide wrong;
            string kind = Utils.GetPrefabName(gameObject);
            // A listed kind turns the guessed front toward the listed side, so with Left a guess
            // of (0, 0, 1) becomes (1, 0, 0).
            return Misleading.TryGetValue(kind, out wrong) ? Facing(guessed, wrong) : guessed;
        }

        private UnityEngine.Vector3 GuessFront()
        {
            // The front falls back to local forward when either lid state is missing or cannot be
            // measured, or when the horizontal shift is under 0.01.
            if (_chest.m_open == null || _chest.m_closed == null)
            {
                return Vector3.forward;
            }

            Bounds open;
            Bounds closed;
            if (!Measure(_chest.m_open.transform, null, out open) ||
                !Measure(_chest.m_closed.transform, null, out closed))
            {
                return Vector3.forward;
            }

            Vector3 moved = open.center - closed.center;
            if (Mathf.Max(Mathf.Abs(moved.x), Mathf.Abs(moved.z)) < 0.01f)
            {
                return Vector3.forward;
            }

            // An open lid swings back, away from the front.
            return Mathf.Abs(moved.x) > Mathf.Abs(moved.z)
                ? new Vector3(-Mathf.Sign(moved.x), 0f, 0f)
                : new Vector3(0f, 0f, -Mathf.Sign(moved.z));
        }

        // Where the mass of it is, kept for every kind of piece so that two
        // pieces of the same kind share one.
        private Bounds Body()
        {
            // Its triangles where they can be measured, otherwise the box last
            // seen, otherwise its meshes or collider.
            string name = _kind;
            Bounds body;
            // The first piece of a kind to be measured fixes the body for all of them. For a piece
            // that changes shape the kind includes its measured box, so each shape gets its own
            // entry.
            if (!Bodies.TryGetValue(name, out body))
            {
                Bounds? built = null;
                try
                {
                    built = Surface.Around(Shape());
                }
                catch (Exception error)
                {
                    TimsPlugin.Log.LogWarning(
                        "Could not measure " + name + ", so its board may sit away from it: " + error.Message);
                }

                // A failed measure or one with no result falls back to the last seen box and then
                // to RoughBody. That result is cached too, so the piece is not measured again.
                body = built ?? (_seen ?? RoughBody());
                Bodies[name] = body;
            }

            return body;
        }

        private Bounds RoughBody()
        {
            Bounds whole;
            // The whole piece is measured without its open lid. Failing that, a box collider
            // counts only when it sits on this object itself, and the last resort is a half-unit
            // cube at the origin.
            if (Measure(transform, _chest.m_open != null ? _chest.m_open.transform : null, out whole))
            {
                return whole;
            }

            BoxCollider box = GetComponentInChildren<BoxCollider>();
            return box != null && box.transform == transform
                ? new Bounds(box.center, box.size)
                : new Bounds(Vector3.zero, Vector3.one * 0.5f);
        }

        // Everything its meshes cover, relative to this, leaving out the
        // boards and whatever lies under the part excepted.
        private bool Measure(UnityEngine.Transform part, UnityEngine.Transform except, out Bounds bounds)
        {
            // The bounds are in this object's local space, whichever part is measured.
            bounds = new Bounds();

            bool found = false;
            foreach (MeshFilter piece in part.GetComponentsInChildren<MeshFilter>(true))
            {
                // Our own boards are among the meshes.
                if (piece.sharedMesh == null || piece.name == ChestBoard.Name)
                {
                    continue;
                }

                if (except != null && piece.transform.IsChildOf(except))
                {
                    continue;
                }

                Bounds box = piece.sharedMesh.bounds;
                // Each mesh's local box is turned into its eight corners bit by bit: corner 5 is
                // 101 in binary, so its offset is (1, -1, 1).
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 offset = new Vector3(
                        (corner & 1) == 0 ? -1f : 1f,
                        (corner & 2) == 0 ? -1f : 1f,
                        (corner & 4) == 0 ? -1f : 1f);
                    Vector3 at = transform.InverseTransformPoint(
                        piece.transform.TransformPoint(box.center + Vector3.Scale(box.extents, offset)));

                    // The first corner seeds the bounds, because growing the empty default would
                    // also take in the origin.
                    if (found)
                    {
                        bounds.Encapsulate(at);
                    }
                    else
                    {
                        bounds = new Bounds(at, Vector3.zero);
                        found = true;
                    }
                }
            }

            return found;
        }

        // Which way the given side faces, for a thing whose front faces this way.
        private static Vector3 Facing(Vector3 front, ChestSide side)
        {
            // For a front of (0, 0, 1), Left gives (1, 0, 0), Right gives (-1, 0, 0) and Back
            // gives (0, 0, -1). Any other side returns the front unchanged.
            switch (side)
            {
                case ChestSide.Back:
                    return -front;
                case ChestSide.Left:
                    return Vector3.Cross(Vector3.up, front);
                case ChestSide.Right:
                    return Vector3.Cross(front, Vector3.up);
                default:
                    return front;
            }
        }

        private Container _chest;
        /// <summary>
        /// This starts as the prefab name. LooksDifferent replaces it with one naming the measured
        /// box, which sends later cache lookups to fresh entries.
        /// </summary>
        private string _kind;
        private bool _changesShape;
        private Transform _box;
        /// <summary>
        /// The last box measured for a piece that changes shape, null until the first measurement.
        /// </summary>
        private Bounds? _seen;
        /// <summary>
        /// The last data revision, name change count and tree seen by Check, kept so it knows when
        /// to read again.
        /// </summary>
        private uint _revision;
        private int _writers;
        private ItemTree _tree;
        private string _icon;
        private Picture _picture;
        private ChestSide _side;
        private string _name = string.Empty;
        private ChestBoard _board;
        private ChestSign _sign;

        private void Awake()
        {
            _chest = GetComponent<Container>();
            _kind = Utils.GetPrefabName(gameObject);
            _changesShape = ChestLabel.ChangesShape(_chest);
            // The first check waits a random 0.1 to 0.6 seconds, so chests loaded together do not
            // all check on one frame.
            InvokeRepeating("Check", UnityEngine.Random.Range(0.1f, 0.6f), 0.5f);
        }

        // Twice a second: read what the chest wants shown, and place and
        // show the board when that or its shape has changed.
        private void Check()
        {
            ZDO zdo = ChestRules.Save(_chest);
            // With no saved data or no local player, nothing is updated and the board stays as it
            // was.
            if (zdo == null || Player.m_localPlayer == null)
            {
                return;
            }

            // What there is to show changes only when the item tree, the
            // chest's data or the names do.
            ItemTree tree = ItemTree.Current;
            bool shape = false;

            if (_tree != tree || _revision != zdo.DataRevision || _writers != NameWriters.Changes)
            {
                Node category = ChestLabel.GetIcon(zdo);
                Picture picture = category != null ? SharpIcons.Get(category) : null;
                ChestSide side = ChestLabel.GetSide(zdo);
                string said = ChestLabel.ShowsName(zdo) ? ChestLabel.GetSignName(zdo) : string.Empty;

                // Only a change in picture, side or name calls for placing the board again.
                shape = picture != _picture || side != _side || said != _name;
                _name = said;
                _tree = tree;
                _revision = zdo.DataRevision;
                _writers = NameWriters.Changes;

                _icon = category != null ? category.Key : null;
                _picture = picture;
                _side = side;
            }

            // The sign is made the first time a name is set, and the board the first time anything
            // shows. Making either one forces a placement.
            if (_name.Length > 0 && _sign == null)
            {
                _sign = ChestSign.Create(transform);
                shape = true;
            }
            bool showing = _picture != null || HasName;
            if (showing && _board == null)
            {
                _board = new ChestBoard(transform);
                shape = true;
            }

            // The camera is only asked for where there is a board to show.
            Camera eye = showing || _board != null ? Utils.GetMainCamera() : null;
            bool near = eye != null &&
                Vector3.Distance(eye.transform.position, transform.position) < FarthestSeen;

            // A piece that changes shape is measured again only while the camera is near, or once
            // if it never was, so far pieces do not measure every half second.
            if (_changesShape && showing && (near || !_seen.HasValue) && LooksDifferent())
            {
                shape = true;
            }

            if (shape && showing)
            {
                Place();
            }

            if (_board != null)
            {
                _board.Show(near && showing);
                if (_sign != null)
                {
                    _sign.Show(near && HasName);
                }
            }
        }

        // Whether a piece which changes shape now covers a different box,
        // measured from its first named box where it has one.
        private bool LooksDifferent()
        {
            // The first named child with a measurable extent is used; otherwise the whole piece is
            // measured.
            Transform sheet = Boxes.Select(name => transform.Find(name))
                .FirstOrDefault(part => part != null && Surface.Extent(transform, part).HasValue);

            Bounds? seen = Surface.Extent(transform, sheet ?? transform);
            if (!seen.HasValue)
            {
                return false;
            }

            // Finer where a named box is measured.
            float fine = sheet != null ? 0.01f : 0.06f;
            // It counts as unchanged only when it is the same box as before and both its min and
            // max corners lie within that distance.
            if (_seen.HasValue && sheet == _box)
            {
                if (Vector3.Distance(seen.Value.min, _seen.Value.min) < fine &&
                    Vector3.Distance(seen.Value.max, _seen.Value.max) < fine)
                {
                    return false;
                }
            }

            _box = sheet;
            _seen = seen;
            // The new kind adds the box name, or loose, and its corners to two places, so Body,
            // ClearOf and Behind measure and cache this shape separately.
            _kind = string.Format(
                "{0} {1} {2:0.00} {3:0.00}",
                Utils.GetPrefabName(gameObject),
                sheet != null ? sheet.name : "loose",
                seen.Value.min,
                seen.Value.max);
            return true;
        }

        private bool HasName
        {
            get { return _name.Length > 0 && _sign != null; }
        }

        private BoardLayout Arrange(float across, float tall)
        {
            return BoardLayout.Arrange(across, tall, _picture != null,
                HasName ? room => _sign.Measure(_name, room) : (System.Func<Vector2, Vector2>)null);
        }

        private void Place()
        {
            Vagon cart = GetComponentInParent<Vagon>();
            if (cart != null)
            {
                PlaceOnCart(cart);
                return;
            }

            Bounds body = Body();
            Vector3 facing = Facing(Front(), _side);
            Vector3 size = transform.lossyScale;
            // Width across the face: facing on x means the face spans z, so a body of 1 by 0.8 by
            // 0.6 at scale 1 facing x is 0.6 across. Squash swaps the x and z scales to match.
            float reach = facing.x != 0f ? body.size.z * size.z : body.size.x * size.x;
            Vector3 squash = facing.x != 0f ? new Vector3(size.z, size.y, size.x) : size;

            // On its left or right side, a band of that side clear of
            // anything in front of it.
            Surface.Band band = _side == ChestSide.Left || _side == ChestSide.Right
                ? ClearOf(facing, body)
                : null;

            float high = band != null ? (band.Top - band.Bottom) * size.y : 0f;

            // The band is used only where it is tall enough for what is shown.
            if (high >= (_picture != null ? 0.25f : 0.12f))
            {
                float through = (band.Top + band.Bottom) / 2f;

                // This sets the coordinate along facing: with facing (1, 0, 0), a centre x of 0.1
                // and a depth of 0.5, 0.1 + 0.5 - 0.1 leaves x at 0.5. Lean pushes it further out
                // the higher the band's middle sits above its bottom.
                Vector3 centre = body.center + facing * (band.Depth + band.Lean * (through - band.Bottom) -
                    Vector3.Dot(body.center, facing));
                centre.y = through;
                // Forward and up both tilt by Lean, so the board lies along a leaning face.
                Vector3 forward = transform.TransformDirection((facing - Vector3.up * band.Lean).normalized);

                Show(Arrange(reach, high), transform.TransformPoint(centre) + forward * Thin, forward,
                    transform.TransformDirection((Vector3.up + facing * band.Lean).normalized),
                    Thin + Sunk, squash);
                return;
            }

            BoardLayout layout = Arrange(reach, body.size.y * size.y);

            // Out over whatever protrudes from the face where the board goes,
            // measured for the board's own size.
            Depth behind = Behind(facing, body,
                new Vector2(layout.Size.x / squash.x, layout.Size.y / squash.y));

            Vector3 stands = transform.TransformDirection(facing);
            Vector3 center = transform.TransformPoint(body.center +
                facing * (behind.Outermost - Vector3.Dot(body.center, facing)));

            // Thick enough to reach back to where it would rest, though no
            // further than a limit.
            float difference = Mathf.Clamp((behind.Outermost - behind.Resting) * squash.z, 0f, 0.15f);
            float thick = difference + Thin + Sunk;
            Show(layout, center + stands * Thin, stands, transform.up, thick, squash);
        }

        // Sets the board, and the name beside it where there is one.
        private void Show(BoardLayout layout, Vector3 front, Vector3 outward, Vector3 up, float thick, Vector3 stretch)
        {
            Quaternion rotation = Quaternion.LookRotation(-outward, up);
            _board.Set(layout, _icon, _picture, front, rotation, thick, stretch);

            if (HasName)
            {
                // The name goes at the layout's name position, turned with the board and 0.004
                // further out than the board's front point. Only the x and y of stretch are
                // passed.
                _sign.Write(_name, front + rotation * (Vector3)layout.NameAt + outward * 0.004f,
                    rotation, layout.Name, (Vector2)stretch);
            }
        }

        private Surface.Band ClearOf(Vector3 away, Bounds body)
        {
            // Results are cached per kind and side, failures included, so a failure is logged once
            // and its band stays null.
            string key = _kind + _side;
            Surface.Band band;
            if (!Bands.TryGetValue(key, out band))
            {
                try
                {
                    float across = away.x != 0f ? body.size.z : body.size.x;
                    band = Surface.Clear(Shape(), away, body.center, across * 0.85f, body.min.y, body.max.y);
                }
                catch (Exception error)
                {
                    TimsPlugin.Log.LogWarning(
                        "Could not measure " + key + ", so its board may be covered by part of it: " + error.Message);
                }

                Bands[key] = band;
            }

            return band;
        }

        private List<Vector3> Shape()
        {
            if (_changesShape && _box == null)
            {
                return new List<Vector3>();
            }

            return Surface.Triangles(transform, _changesShape ? _box : transform,
                _chest.m_open != null ? _chest.m_open.transform : null,
                _chest.m_closed != null ? _chest.m_closed.transform : null);
        }

        private Depth Behind(Vector3 away, Bounds body, Vector2 size)
        {
            // Sizes are rounded up to steps of 0.05 so that near sizes share a cache entry; 0.62
            // becomes 0.65.
            Vector2 rounded = new Vector2(Mathf.Ceil(size.x * 20f) / 20f, Mathf.Ceil(size.y * 20f) / 20f);
            string key = string.Format("{0} {1} {2:0.00} {3:0.00}", _kind, _side, rounded.x, rounded.y);
            Depth depth;
            if (!Measured.TryGetValue(key, out depth))
            {
                // This is the body box's own face along away: a centre x of 0.1 with a half-width
                // of 0.4 facing (1, 0, 0) gives 0.5. It stands in when measuring fails.
                float face = Vector3.Dot(body.center + Vector3.Scale(away, body.extents), away);
                depth = new Depth { Outermost = face, Resting = face };
                try
                {
                    List<Vector3> shape = Shape();
                    depth.Outermost = Surface.Outermost(shape, away, body.center, rounded.x, rounded.y) ?? face;
                    // When no resting depth is found it equals Outermost, so Place adds no extra
                    // thickness.
                    depth.Resting = Surface.Feel(shape, away, body.center, Mathf.Min(rounded.x, rounded.y)) ??
                        depth.Outermost;
                }
                catch (Exception error)
                {
                    TimsPlugin.Log.LogWarning(
                        "Could not measure " + key + ", so its board may sit away from it: " + error.Message);
                }

                Measured[key] = depth;
            }

            return depth;
        }
    }
}
