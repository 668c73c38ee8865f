using System;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

// The engine, Netcode and the config path are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A board bought and spawned as the example does, under a config file written for the test.</summary>
internal sealed class Board
{
    public readonly GameObject gameObject;
    public readonly ChessObject chess;
    public readonly PlayerControllerB player;

    public Board(string config = null)
    {
        UseConfig(config);
        Scene.Unload();
        gameObject = Program.BuyBoard();
        chess = gameObject.GetComponent<ChessObject>();
        player = new GameObject("Player").AddComponent<PlayerControllerB>();
    }

    /// <summary>Points BepInEx at a fresh config folder holding this file, or no file where it is null.</summary>
    public static string UseConfig(string config)
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "chessmod-tests");
        string file = Path.Combine(Paths.ConfigPath, "BranoRex.ChessMod.cfg");
        Directory.CreateDirectory(Paths.ConfigPath);
        File.Delete(file);
        if (config != null)
        {
            File.WriteAllText(file, config);
        }
        return file;
    }

    /// <summary>What the action writes to standard output: the log sources and the sounds.</summary>
    public static string Printed(Action action)
    {
        var printed = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    /// <summary>Runs the example's commands, each followed by a tick.</summary>
    public void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command, gameObject, player);
            Scene.Tick();
        }
    }

    public GameObject Find(string name) => gameObject.transform.Find(name).gameObject;

    public GameObject Tile(int index) => gameObject.transform.Find("Tiles").Find(index.ToString()).gameObject;

    /// <summary>The pieces as the example draws them from the scene, in FEN's piece placement.</summary>
    public string Fen
    {
        get
        {
            var fen = new StringBuilder();
            foreach (string row in Rows)
            {
                int empty = 0;
                for (int x = 0; x < 8; x++)
                {
                    string cell = row.Substring(3 + (4 * x), 2);
                    if (cell == " .")
                    {
                        empty++;
                        continue;
                    }
                    fen.Append(empty > 0 ? empty.ToString() : "").Append(cell[0] == 'w' ? cell[1] : char.ToLower(cell[1]));
                    empty = 0;
                }
                fen.Append(empty > 0 ? empty.ToString() : "").Append('/');
            }
            return fen.ToString().TrimEnd('/');
        }
    }

    /// <summary>The highlighted squares as the example draws them, from a8 to h1.</summary>
    public string Lit => string.Join(" ", Rows.SelectMany((row, y) => Enumerable.Range(0, 8).Where(x => row[2 + (4 * x)] == '[').Select(x => $"{(char)('a' + x)}{8 - y}")));

    private string[] Rows => Program.Draw(gameObject).Split('\n').Skip(2).Take(8).ToArray();

    /// <summary>Sets a position, white to move, through the server RPC; the previous board is stored.</summary>
    public void SetUp(string fen) => chess.UpdateBoardServerRpc(Position(fen), chess.BoardToString(), false);

    /// <summary>A FEN piece placement as ChessObject's board string.</summary>
    public static string Position(string fen) => string.Concat(fen.Replace("/", "").SelectMany(c => char.IsDigit(c)
        ? Enumerable.Repeat("00", c - '0')
        : new[] { ("PRNBQK".IndexOf(char.ToUpper(c)) + 1 + (char.IsUpper(c) ? 6 : 0)).ToString("00") }));

    public const string Start = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR";
    public const string AfterE4 = "rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR";
}
