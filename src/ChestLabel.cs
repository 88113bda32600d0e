/*
 * Stores a chest's name, the name's writer, an icon line, the icon's side and a show-name flag as
 * keyed values on the chest's ZDO. Names are cleaned when written and again when read. Readers
 * derive plain, sign and shortened title forms from the one stored name through GetName. Two
 * Harmony postfixes put the plain name in place of the container's generic name and add an
 * "Accepts" line built from the chest's filter. That summary is cached against the last ZDO, its
 * data revision and the current item tree, so repeated hover calls skip reloading the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace LorsaVel.TIMS
{
  //A name written on a chest, remembered where the chest is
  internal static class ChestLabel
  {
    public const int LongestName = 100;
    /// <summary>
    /// TitleOf cuts longer names to this many characters and adds "...".
    /// </summary>
    const int LongestTitle = 24;
    /// <summary>
    /// The ZDO keys each value lives under; data saved under a different key string is not read.
    /// </summary>
    const string NameKey = "TIMS_name";
    const string WriterKey = "TIMS_nameBy";
    const string IconKey = "TIMS_icon";
    const string SideKey = "TIMS_iconSide";
    const string ShowNameKey = "TIMS_showName";

    /// <summary>
    /// Matches one tag: a "&lt;", any run without angle brackets, then "&gt;"; KeepHarmless tests
    /// each match against Harmless.
    /// </summary>
    static readonly Regex Tag = new Regex(@"<[^<>]*>");
    /// <summary>
    /// Whole-tag whitelist: opening or closing b, i, u, s, color, size or br, or "#" plus hex
    /// digits, then anything up to "&gt;". Case is ignored, so &lt;B&gt; passes too.
    /// </summary>
    static readonly Regex Harmless = new Regex(@"^</?(b|i|u|s|color|size|br|#[0-9a-f]+)\b[^<>]*>$", RegexOptions.IgnoreCase);
    /// <summary>
    /// Cache for ChangesShape, keyed by prefab name and filled on the first look at each prefab.
    /// </summary>
    static readonly Dictionary<string, bool> Changing = new Dictionary<string, bool>();
    /// <summary>
    /// Assemblies of the matching plugins, found once and reused; an empty list means none are
    /// loaded.
    /// </summary>
    static List<Assembly> _dynamicStorage;

    /// <summary>
    /// Cleaning again on read means a value written without SetName still loses '$' and control
    /// characters.
    /// </summary>
    public static string GetName(ZDO save) =>
      NameWriters.Show(Clean(save.GetString(NameKey)), save.GetString(WriterKey));
    public static void SetName(ZDO save, string name) { save.Set(NameKey, Clean(name)); save.Set(WriterKey, NameWriters.Own); }

    /// <summary>
    /// Cache for Accepts, valid only while the save, its DataRevision and ItemTree.Current all
    /// still match.
    /// </summary>
    static ZDO _seen;
    static ItemTree _seenTree;
    static uint _seenRevision;
    static string _seenAccepts;

    /// <summary>
    /// Sign text keeps only whitelisted formatting tags.
    /// </summary>
    public static string GetSignName(ZDO save) => KeepHarmless(GetName(save));

    //Keeping the formatting tags makes a colour name like <color=red>x</color> still show
    static string KeepHarmless(string name)
    {
      string before = null;
      // Loops until nothing changes, because removing one tag can form another: "<<x>script>"
      // first loses "<x>", leaving "<script>", which the next pass removes.
      while (before != name) { before = name; name = Tag.Replace(name, tag => Harmless.IsMatch(tag.Value) ? tag.Value : string.Empty); }
      return name;
    }
    public static bool ChangesShape(Container chest)
    {
      // Every chest of one prefab gets the answer worked out for the first one checked.
      string prefab = Utils.GetPrefabName(chest.gameObject);
      bool changes;
      if (!Changing.TryGetValue(prefab, out changes))
      {
        // Only plugins with a live Instance count.
        _dynamicStorage = _dynamicStorage ?? Chainloader.PluginInfos.Values
          .Where(mod => mod.Instance != null && mod.Metadata.GUID.StartsWith("com.muji.DynamicStorage", StringComparison.OrdinalIgnoreCase))
          .Select(mod => mod.Instance.GetType().Assembly).ToList();
        // True when any component on this chest comes from one of those assemblies; with none
        // loaded it is false without scanning.
        Changing[prefab] = changes = _dynamicStorage.Count > 0
          ? chest.GetComponents<MonoBehaviour>().Any(part => part != null && _dynamicStorage.Contains(part.GetType().Assembly))
          : false;
      }
      return changes;
    }

    /// <summary>
    /// Flattens the name to one line: each &lt;br&gt; becomes a space, rich text tags go, then any
    /// leftover '&lt;' or '&gt;', so "a&lt;br&gt;b" reads "a b".
    /// </summary>
    static string GetPlainName(ZDO save) =>
      GetName(save).Replace("<br>", " ").RemoveRichTextTags().Replace("<", string.Empty).Replace(">", string.Empty).Trim();

    public static bool ShowsName(ZDO save) => save.GetBool(ShowNameKey);
    public static void SetShowsName(ZDO save, bool shows) => save.Set(ShowNameKey, shows);

    /// <summary>
    /// The test Clean applies to every letter. '$' is refused because names pass through
    /// Localization.Localize, where '$' starts a token.
    /// </summary>
    public static bool IsAllowed(char letter) => letter != '$' && !char.IsControl(letter);
    static string Clean(string name) => new string(name.Where(IsAllowed).ToArray()).Trim();

    /// <summary>
    /// A chest anywhere under a Ship gets no icon.
    /// </summary>
    public static bool CanShowIcon(Container chest) => chest.GetComponentInParent<Ship>() == null;

    /// <summary>
    /// Null clears the icon by storing an empty key.
    /// </summary>
    public static void SetIcon(ZDO save, Node line) => save.Set(IconKey, line?.Key ?? string.Empty);
    public static Node GetIcon(ZDO save)
    {
      string key = save.GetString(IconKey);
      // The icon counts only while its line exists in the current tree and is ticked in the
      // chest's filter; otherwise null, though the stored key stays.
      Node line = key.Length == 0 ? null : ItemTree.Current.FindLine(key);
      return line != null && ChestFilter.Load(save).IsTicked(line) ? line : null;
    }
    public static ChestSide GetSide(ZDO save) => (ChestSide)save.GetInt(SideKey);
    public static void SetSide(ZDO save, ChestSide side) => save.Set(SideKey, (int)side);

    public static string NameOf(Container chest)
    {
      ZDO save = ChestRules.Save(chest);
      string name = save == null ? string.Empty : GetPlainName(save);
      // Falls back to the container's m_name, possibly a localization token, when there is no ZDO
      // or the plain name is empty.
      return name.Length > 0 ? name : chest.m_name;
    }

    //The name that opens the screen, shortened until it fits the title bar
    public static string TitleOf(Container chest)
    {
      ZDO save = ChestRules.Save(chest);
      string name = save == null ? string.Empty : GetPlainName(save);
      // Null, not empty, when unnamed. A 30-letter name becomes its first 24 letters, trailing
      // spaces trimmed, plus "...".
      return name.Length == 0 ? null : name.Length <= LongestTitle ? name : name.Substring(0, LongestTitle).TrimEnd() + "...";
    }

    //Only computed while the pointer is over the chest, so the summary is built then and cached
    static string Accepts(ZDO save)
    {
      ItemTree tree = ItemTree.Current;
      if (_seen != save || _seenRevision != save.DataRevision || _seenTree != tree)
      {
        _seen = save;
        _seenRevision = save.DataRevision;
        _seenTree = tree;
        ChestFilter filter = ChestFilter.Load(save);
        // An empty filter gives null, so no Accepts line is added; 4 is the limit passed to
        // Summary.
        _seenAccepts = filter.IsEmpty ? null : filter.Summary(tree.Categories, 4);
      }
      return _seenAccepts;
    }

    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverName))]
    static class Container_GetHoverName
    {
      /// <summary>
      /// An unnamed chest still gets a result, since NameOf then returns m_name.
      /// </summary>
      static void Postfix(Container __instance, ref string __result) => __result = NameOf(__instance);
    }

    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    static class Container_GetHoverText
    {
      static void Postfix(Container __instance, ref string __result)
      {
        ZDO save = ChestRules.Save(__instance);
        if (save == null) return;

        //The hover text is this name followed by the inventory size, and it is built from
        //m_name rather than from the hover name, so the name has to be put in by hand too
        string name = GetPlainName(save);
        string generic = Localization.instance.Localize(__instance.m_name);
        // Swapped only when the result starts with the localized generic name; otherwise it stays
        // as the game built it.
        if (name.Length > 0 && __result.StartsWith(generic, StringComparison.Ordinal))
          __result = name + __result.Substring(generic.Length);

        //On a second line, after the size, because the summary can run long
        string accepts = Accepts(save);
        if (accepts != null)
        {
          int lineBreak = __result.IndexOf('\n');
          // Goes before the first line break, or at the end when there is none: "Box (2/18)\n[E]
          // Open" becomes "Box (2/18)\nAccepts: ...\n[E] Open".
          __result = __result.Insert(lineBreak < 0 ? __result.Length : lineBreak, "\nAccepts: " + accepts);
        }
      }
    }
  }
}
