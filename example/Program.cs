// The start: does the game's part, which is not here, and no more. It loads the plug-in as BepInEx
// does, starts the host, buys the board from the Decor store and lets a player click it, reading one
// command a line: a square a1 to h8, "undo", "reset", "wait N" (seconds) or "quit".
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ChessMod;
using GameNetcodeStuff;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        GameObject board = BuyBoard();
        var player = new GameObject("Player").AddComponent<PlayerControllerB>();
        Console.Write(Draw(board));
        string command;
        while ((command = Console.ReadLine()?.Trim()) != null && command != "quit")
        {
            Run(command, board, player);
            Scene.Tick();
            Console.Write(Draw(board));
        }
        Scene.Unload();
    }

    /// <summary>Loads the plug-in, starts the host and buys and spawns the board, then lets a tick pass.</summary>
    public static GameObject BuyBoard()
    {
        new GameObject("BepInEx").AddComponent<ChessModBase>();
        NetworkManager.Singleton.StartHost();
        Console.WriteLine("Decor store:");
        foreach (var sold in Unlockables.registered.Where(r => r.store == StoreType.Decor))
        {
            Console.WriteLine($"  {sold.item.name}: {sold.price}");
        }
        GameObject prefab = Unlockables.registered.Last().item.unlockable.prefabObject;
        GameObject board = UnityEngine.Object.Instantiate(prefab);
        if (NetworkManager.Singleton.NetworkPrefabs.Contains(prefab))
        {
            board.GetComponent<NetworkObject>().Spawn();
        }
        Scene.Tick();
        Console.WriteLine("Board scale: " + board.transform.localScale.x);
        return board;
    }

    public static void Run(string command, GameObject board, PlayerControllerB player)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        {
            Scene.Tick(seconds);
            return;
        }
        Transform target = command switch
        {
            "undo" => board.transform.Find("ResetMoveButton"),
            "reset" => board.transform.Find("ResetButton"),
            _ when command.Length == 2 && command[0] >= 'a' && command[0] <= 'h' && command[1] >= '1' && command[1] <= '8'
                => board.transform.Find("Tiles").Find(((('8' - command[1]) * 8) + command[0] - 'a').ToString()),
            _ => null,
        };
        if (target == null)
        {
            Console.WriteLine("Commands: a square a1 to h8, undo, reset, wait N, quit.");
        }
        else if (!target.gameObject.activeInHierarchy)
        {
            Console.WriteLine("There is nothing to click there.");
        }
        else
        {
            var trigger = target.GetComponent<InteractTrigger>();
            if (target.parent == board.transform)
            {
                Console.WriteLine($"{target.name}: {trigger.hoverTip}");
            }
            trigger.onInteract.Invoke(player);
        }
    }

    /// <summary>
    /// Draws the board from the scene as a renderer would: each active piece on the tile it stands on,
    /// by its name and material (wP, bN, ...), the highlighted tiles in brackets, and the buttons shown.
    /// </summary>
    public static string Draw(GameObject board)
    {
        Transform tiles = board.transform.Find("Tiles");
        var squares = new string[64];
        foreach (Transform piece in board.transform)
        {
            var renderer = piece.GetComponent<MeshRenderer>();
            Transform tile = tiles.Cast<Transform>().FirstOrDefault(t => t.localPosition.Equals(piece.localPosition));
            if (renderer != null && piece.gameObject.activeSelf && tile != null)
            {
                squares[int.Parse(tile.name)] = char.ToLower(renderer.material.name[0]) + (piece.name.StartsWith("Kn") ? "N" : piece.name.Substring(0, 1));
            }
        }
        var text = new StringBuilder("\n   a   b   c   d   e   f   g   h\n");
        for (int row = 0; row < 8; row++)
        {
            text.Append(8 - row).Append(' ');
            for (int x = 0; x < 8; x++)
            {
                bool lit = tiles.Find(((row * 8) + x).ToString()).GetComponent<MeshRenderer>().enabled;
                text.Append(lit ? '[' : ' ').Append(squares[(row * 8) + x] ?? " .").Append(lit ? ']' : ' ');
            }
            text.Append(8 - row).Append('\n');
        }
        text.Append("   a   b   c   d   e   f   g   h\nButtons:");
        foreach (Transform button in board.transform.Cast<Transform>().Where(b => b.GetComponent<InteractTrigger>() != null && b.gameObject.activeSelf))
        {
            text.Append(' ').Append(button.name);
        }
        return text.Append('\n').ToString();
    }
}
