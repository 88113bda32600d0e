/*
 * Keeps a single rules text in step between the file on disk, the server and the clients. Register
 * has to run first, creating the RPC and handing Pack to Jotunn's initial synchronization for
 * joining clients. On the server, Update polls the file and Read reloads it only when its write
 * time changes. Change and ServerReceives apply edits made against the current text, and Tell
 * sends the result to every peer. A client takes Text only from ClientReceives, and ZNet_Awake
 * clears the shared static state at the start of each session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace LorsaVel.TIMS;

/// <summary>
/// The category settings, lorsavel.tims.categories.txt, a plain file in BepInEx's config folder, where a line
/// of it is <c>item/*_Unidentified = Misc &gt; Unidentified</c>. The server reads it and sends it to every client.
/// </summary>
internal static class CategoryFile
{
    private const string FileName = "lorsavel.tims.categories.txt";
    private const string RpcName = "Categories";

    private static CustomRPC? _rpc;
    /// <summary>
    /// Set only by ClientReceives and cleared in ZNet_Awake, so a client is never treated as an
    /// editor before the server's text has arrived.
    /// </summary>
    private static bool _received;
    /// <summary>
    /// Write time of the file as last read or saved. Write records it after saving, so Update does
    /// not reload its own save as an outside change.
    /// </summary>
    private static DateTime _written;
    private static float _nextLook;

    /// <summary>Raised whenever the category settings change, on the server or as received from it.</summary>
    public static event Action? Answered;

    /// <summary>Where the file is. On a dedicated server that is inside the server's own BepInEx folder.</summary>
    private static string FilePath => Path.Combine(Paths.ConfigPath, FileName);

    /// <summary>
    /// Whether the local player is allowed to change the category settings. True on the server itself, whether a
    /// listen server or a dedicated one, and on a client once the server has answered and the player is an admin.
    /// </summary>
    public static bool CanEdit => ZNet.instance != null && (ZNet.instance.IsServer() || (_received && SynchronizationManager.Instance.PlayerIsAdmin));

    /// <summary>The file as it has been read, or nothing if it has not been put in yet.</summary>
    public static string Text { get; private set; } = string.Empty;

    public static void Register()
    {
        _rpc = NetworkManager.Instance.AddRPC(RpcName, ServerReceives, ClientReceives);
        SynchronizationManager.Instance.AddInitialSynchronization(_rpc, Pack);
    }

    /// <summary>
    /// On the server, looks every few seconds whether the file was changed on disk, and sends it out if it was.
    /// </summary>
    public static void Update()
    {
        if (Time.time < _nextLook || ZNet.instance == null || !ZNet.instance.IsServer())
        {
            return;
        }
        _nextLook = Time.time + LookEvery;

        // Saving the file without edits gives it a new write time, so Read reloads it; comparing
        // the text keeps that reload from being broadcast.
        var before = Text;
        Read();
        if (Text != before)
        {
            Tell();
        }
    }

    /// <summary>
    /// Change the category settings, on the server. A client sends the whole file again with the text it saw,
    /// rather than a patch of it, so whichever version of the file is in force afterwards is one somebody chose.
    /// </summary>
    public static void Change(string from, string to)
    {
        // A client's edit goes to the server, and Text here stays as it was until the server's
        // reply arrives through ClientReceives.
        if (ZNet.instance.IsServer())
        {
            // A change made against text that has changed since is dropped. The current text is sent out either way.
            if (from == Text)
            {
                Write(to);
            }
            Tell();
            return;
        }

        var package = new ZPackage();
        package.Write(from);
        package.Write(to);
        _rpc!.SendPackage(ZNet.instance.GetServerPeer().m_uid, package);
    }

    /// <summary>The lines without those that pick this item out, from a file's text.</summary>
    public static string Without(string text, string prefab) =>
        string.Join("\n", text.Split('\n').Where(line => !string.Equals(ItemOf(line), prefab, StringComparison.OrdinalIgnoreCase)).ToArray());

    /// <summary>The lines with one more in them. See <see cref="Moved"/> for where it goes.</summary>
    public static string With(string text, string line)
    {
        var lines = text.Split('\n').ToList();
        // chest is the first rule line, neither blank nor a # comment; came is the title that
        // marks lines added in game.
        var chest = lines.FindIndex(IsActive);
        var came = lines.FindIndex(l => l.Trim() == Moved);

        // A title already standing above the first rule takes the new line under it, so it is still matched first.
        // Only when there is none is a new title made, at the end of a file without rules or above the first block.
        if (came >= 0 && (chest < 0 || came < chest))
        {
            // Example: lines '# Moved in game', 'A = B', '', 'X = Y' give came 0 and chest 1, so
            // the new line goes in at 1, ahead of A = B and matched before it.
            lines.Insert(came + 1, line);
            return string.Join("\n", lines.ToArray());
        }
        if (chest < 0)
        {
            return text.TrimEnd() + "\n\n" + Moved + "\n" + line + "\n";
        }

        // Walks up to the top of the first rule's block of non-blank lines, so a comment heading
        // that block stays with it. Example: '# Epic Loot', 'A = B' gives chest 1, which moves to
        // 0, and the title, the line and a blank go in above the comment.
        while (chest > 0 && lines[chest - 1].Trim().Length > 0)
        {
            chest--;
        }
        lines.InsertRange(chest, new[] { Moved, line, string.Empty });
        return string.Join("\n", lines.ToArray());
    }

    private static bool IsActive(string line)
    {
        line = line.Trim();
        return line.Length > 0 && line[0] != '#';
    }

    /// <summary>The prefab a line puts into a category, whether or not it says which mod it comes from.</summary>
    private static string? ItemOf(string line)
    {
        // Splits at the last =, as CategoryOverrides does. A comment, a blank or a line without =
        // gives null, so Without keeps such lines for any non-null prefab.
        var split = line.LastIndexOf('=');
        if (split <= 0 || !IsActive(line))
        {
            return null;
        }
        var match = line.Substring(0, split);
        return match.Substring(match.LastIndexOf('/') + 1).Trim();
    }

    /// <summary>Read the file when it has changed, starting one if there is none.</summary>
    private static void Read()
    {
        try
        {
            // A missing file is started from the template. Its write time then differs from
            // _written, so the lines below load it and report on it.
            if (!File.Exists(FilePath))
            {
                Text = Clean(CategoryOverrides.Template);
                File.WriteAllText(FilePath, Text.Replace("\n", Environment.NewLine));
            }

            var written = File.GetLastWriteTimeUtc(FilePath);
            if (written == _written)
            {
                return;
            }

            Text = Clean(File.ReadAllText(FilePath));
            // Recorded only after a read succeeds, so a failed read is tried again at the next
            // look.
            _written = written;
            Report();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // A locked or unreadable file leaves Text as it was. Update retries every few seconds,
            // so only a debug line is written.
            TimsPlugin.Log.LogDebug($"Could not read {FileName}: {error.Message}");
        }
    }

    /// <summary>Take new settings in and save them to the file.</summary>
    private static void Write(string text)
    {
        Text = Clean(text);
        try
        {
            // Kept before the new one goes over it, so settings that stopped working are still there to look at.
            if (File.Exists(FilePath))
            {
                File.Copy(FilePath, FilePath + ".old", true);
            }
            File.WriteAllText(FilePath, Text.Replace("\n", Environment.NewLine));
            _written = File.GetLastWriteTimeUtc(FilePath);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            TimsPlugin.Log.LogError($"Could not save {FileName}, so these changes last until the server stops: {error.Message}");
        }
        Report();
    }

    private static string Clean(string text) => text.Replace("\r", string.Empty).TrimStart('\uFEFF');

    private static void Report()
    {
        foreach (var bad in new CategoryOverrides(Text).Bad)
        {
            TimsPlugin.Log.LogWarning($"Skipped a line in {FileName} that could not be read: {bad}");
        }
    }

    private static ZPackage Pack()
    {
        var package = new ZPackage();
        package.Write(Text);
        return package;
    }

    private static void Tell()
    {
        _rpc!.SendPackage(ZNet.instance.GetPeers(), Pack());
        Answered?.Invoke();
    }

    /// <summary>An admin asking for the settings to be changed. Anything else gets the current settings back.</summary>
    private static IEnumerator ServerReceives(long sender, ZPackage package)
    {
        // Admin rights are checked by the sending peer's host name; a sender with no peer or no
        // host name is refused.
        var peer = ZNet.instance.GetPeer(sender)?.m_socket.GetHostName();
        if (string.IsNullOrEmpty(peer) || !ZNet.instance.IsAdmin(peer))
        {
            TimsPlugin.Log.LogWarning($"Refused a change to the categories from {sender}, who is not an admin.");
            yield break;
        }

        var from = package.ReadString();
        var to = package.ReadString();
        // A stale from, or a text over Longest characters, is not applied, and the sender gets the
        // current text back. Example: two admins both edit text A; the first to arrive writes B,
        // and the second, still sending from A, is answered with B.
        if (from == Text && to.Length <= Longest)
        {
            Write(to);
            Tell();
        }
        else
        {
            _rpc!.SendPackage(sender, Pack());
        }
    }

    /// <summary>Taking the server's settings in, and remembering that it has answered for this session.</summary>
    private static IEnumerator ClientReceives(long sender, ZPackage package)
    {
        // With no server peer the ?. yields null, which no sender id equals, so the package is
        // ignored.
        if (sender != ZNet.instance.GetServerPeer()?.m_uid)
        {
            TimsPlugin.Log.LogWarning($"Ignored categories from {sender}, which is not the server.");
            yield break;
        }
        Text = package.ReadString();
        _received = true;
        Answered?.Invoke();
    }

    /// <summary>
    /// On the server, drops a routed call of this RPC whose claimed sender is not the peer it arrived from, so a
    /// client cannot pass itself off as another.
    /// </summary>
    [HarmonyPatch(typeof(ZRoutedRpc), "RPC_RoutedRPC")]
    private static class ZRoutedRpc_RPC_RoutedRPC
    {
        private static readonly int Ours = StringExtensionMethods.GetStableHashCode($"lorsavel.tims!{RpcName}");

        private static bool Prefix(ZRpc rpc, ZPackage pkg)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return true;
            }

            // Looked at without taking the package, so the method it hands off to still gets all of it.
            var pos = pkg.GetPos();
            // Skips the first and third longs and the ZDOID, keeping the second long as the
            // claimed sender and the int as the method hash.
            pkg.ReadLong();
            var connection = pkg.ReadLong();
            pkg.ReadLong();
            pkg.ReadZDOID();
            var method = pkg.ReadInt();
            pkg.SetPos(pos);

            if (method != Ours)
            {
                return true;
            }

            // The peer is found by the connection the package came in on. A different claimed
            // sender, or no peer at all, returns false, so the patched method is skipped.
            var peer = ZNet.instance.GetPeers().FirstOrDefault(each => each.m_rpc == rpc);
            if (peer != null && peer.m_uid == connection)
            {
                return true;
            }
            TimsPlugin.Log.LogWarning($"Refused a change to the categories from {peer?.m_uid}, sent as {connection}.");
            return false;
        }
    }

    /// <summary>
    /// A new session starts with nothing received from a server. The server reads its file again.
    /// </summary>
    [HarmonyPatch(typeof(ZNet), "Awake")]
    private static class ZNet_Awake
    {
        private static void Postfix(ZNet __instance)
        {
            // These statics outlive a session, so without clearing them a new session would start
            // with the last server's text and edit rights.
            _received = false;
            _written = default;
            Text = string.Empty;

            // Read here loads Text at once, without waiting for Update's timer, which this reset
            // leaves as it was.
            if (__instance.IsServer())
            {
                Read();
            }
        }
    }

    private const string Moved = "# Moved in game";
    /// <summary>
    /// The most characters ServerReceives takes in a text from a client; Change on the server
    /// itself has no such limit.
    /// </summary>
    private const int Longest = 1_000_000;
    private const float LookEvery = 3f;
}
