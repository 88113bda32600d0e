/*
 * For the tests alone: the members TIMS asks of another mod's wards, under the names it looks for,
 * so that its reflection finds them in this assembly. A ward covers 2 units round itself and lets
 * in the local player while Admits is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WardIsLove.Util
{
    public class WardMonoscript : MonoBehaviour
    {
        public static readonly List<WardMonoscript> m_wardInstances = new List<WardMonoscript>();

        public Permissions permissionsManager = new Permissions();

        public bool IsEnabled() => true;

        public bool IsInside(Vector3 point, float radius) => Vector3.Distance(transform.position, point) <= 2f + radius;
    }

    public class Permissions
    {
        public bool Admits;

        public bool IsPermitted(long player) => Admits;
    }
}

namespace WardIsLove.Extensions
{
    public static class WardMonoscriptExt
    {
        public static string GetAccessMode(Util.WardMonoscript ward) => "OwnerOnly";
    }
}
