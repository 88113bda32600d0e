// Stand-in for BepInEx: KeyboardShortcut, a main key with modifier keys. Written to the .cfg file
// as the keys joined by " + ".
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Unlike BepInEx, there is no IsDown, IsPressed, IsUp or Empty, and modifiers with a None main
    /// key do not throw.
    /// </summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _allKeys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _allKeys = new[] { mainKey }.Concat((modifiers ?? new KeyCode[0])
                .Where(key => key != KeyCode.None && key != mainKey).Distinct().OrderBy(key => key)).ToArray();
        }

        public KeyCode MainKey
        {
            get { return _allKeys != null && _allKeys.Length > 0 ? _allKeys[0] : KeyCode.None; }
        }

        public IEnumerable<KeyCode> Modifiers
        {
            get { return (_allKeys ?? new KeyCode[0]).Skip(1); }
        }

        public override string ToString()
        {
            return MainKey == KeyCode.None ? "None" : string.Join(" + ", _allKeys.Select(key => key.ToString()).ToArray());
        }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut other && MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        }

        public override int GetHashCode()
        {
            return MainKey == KeyCode.None ? 0 : (_allKeys ?? new KeyCode[0]).Aggregate(17, (hash, key) => hash * 31 + (int)key);
        }
    }
}
