/*
 * Creates the plug-in component as BepInEx does and checks what it registers. These include the
 * prefab's piece models, materials and sounds, all 64 tile events, the network prefab and a Decor
 * store entry at price 1. The config file is written with its defaults and read back with changed
 * values on the next load.
 */
using System.IO;
using System.Linq;
using BepInEx;
using ChessMod;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class PluginTests
{
    /// <summary>Loads the plug-in as BepInEx does and returns the board prefab it wired.</summary>
    private static ChessObject Load(string config)
    {
        Board.UseConfig(config);
        new GameObject("BepInEx").AddComponent<ChessModBase>();
        // The board is taken to be the most recent unlockable registered, so each load is checked
        // against its own prefab.
        return Unlockables.registered.Last().item.unlockable.prefabObject.GetComponent<ChessObject>();
    }

    [Fact]
    public void LoadingWiresTheBoardPrefabAndSellsIt()
    {
        ChessObject chess = null;
        string log = Board.Printed(() => chess = Load(null));

        // Default values: size 3, 4 seconds to reset, flip animation on, undo on.
        Assert.Equal((3f, 4f, true, true), (chess.size, chess.timeToReset, chess.doTheFlip, chess.canResetMoves));
        Assert.Equal(
            "Pawn.001 Bishop.001 Queen.001 Knight.001 Rook.001 King.002 Black White BoardFlip BoardHitFloor ChessPieceFalling",
            string.Join(" ", new UnityEngine.Object[] { chess.PawnPrefab, chess.BishopPrefab, chess.QueenPrefab, chess.KnightPrefab, chess.RookPrefab, chess.KingPrefab,
                chess.blackMat, chess.whiteMat, chess.audioFlip, chess.audioFloor, chess.audioFloorPieces }.Select(o => o.name)));
        Transform tiles = chess.transform.Find("Tiles");
        for (int i = 0; i < 64; i++)
        {
            var tile = tiles.Find(i.ToString()).GetComponent<TileChessEvent>();
            // Tile i must carry index i, point back to the board, and fill slot i of both the
            // tiles and tilesMeshRenderer arrays.
            Assert.Equal((i, chess, tile.gameObject, tile.GetComponent<MeshRenderer>()), (tile.tile, tile.chessObject, chess.tiles[i], chess.tilesMeshRenderer[i]));
        }
        Assert.Contains(chess.gameObject, NetworkManager.Singleton.NetworkPrefabs);
        var sold = Unlockables.registered.Last();
        Assert.Equal((1, StoreType.Decor), (sold.price, sold.store));
        Assert.Contains("Chess Mod loaded.", log);
    }

    [Fact]
    public void ConfigIsWrittenWithItsDefaultsAndReadAtTheNextStart()
    {
        Load(null);
        string written = File.ReadAllText(Path.Combine(Paths.ConfigPath, "BranoRex.ChessMod.cfg"));
        // Checks the section order, each key's default value and a description line above each
        // key.
        Assert.Matches(@"^\[ChessMod\]\s+## .+\s+Size = 3\s+## .+\s+UndoMoves = True\s+\[ChessMod.Animation\]\s+## .+\s+ResetAnimation = True\s+## .+\s+TimeAnimation = 4\s*$", written);

        // The edited text is read on the next load; the lowercase "false" still turns undo off.
        ChessObject chess = Load(written.Replace("Size = 3", "Size = 2").Replace("UndoMoves = True", "UndoMoves = false"));
        Assert.Equal((2f, false), (chess.size, chess.canResetMoves));
    }
}
