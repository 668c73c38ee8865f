/*
 * Tests the board reset with the animation on. Partway through the reset, the old position and its
 * move stay and the reset button and placement collider are hidden; after the full time, the start
 * position is laid out. The reset sounds, and triggers taken from a destroyed board do nothing.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class FlipTests
{
    [Fact]
    public void ResetFlipsTheBoardAndLaysOutTheStartAfterTheAnimationTime()
    {
        var board = new Board();
        board.Play("e2", "e4", "reset");
        Assert.False(board.Find("ResetButton").activeSelf || board.Find("PlacementCollider").activeSelf);
        // Three seconds is still short of the reset time, so e4 and its one recorded move remain;
        // the next second completes the reset.
        Scene.Tick(3f);
        Assert.Equal((Board.AfterE4, 1), (board.Fen, board.chess.moves.Count));
        Scene.Tick(1f);
        Assert.Equal((Board.Start, 0), (board.Fen, board.chess.moves.Count));
        Assert.True(board.Find("ResetButton").activeSelf && board.Find("PlacementCollider").activeSelf);
        board.Play("e2");
        // White is to move again, so the e2 pawn lights its two steps and its own square.
        Assert.Equal("e4 e3 e2", board.Lit);
    }

    [Fact]
    public void FlipSoundsTheBoardOnceAndEachStandingPieceOnce()
    {
        var board = new Board();
        string[] lines = Board.Printed(() =>
        {
            board.Play("reset");
            Scene.Tick();
        }).Split(Environment.NewLine);
        // The board sound is printed once, and the falling sound is printed 32 times, once per
        // piece of the starting position.
        Assert.Equal((1, 32), (lines.Count(l => l == "BoardHitFloor"), lines.Count(l => l == "ChessPieceFalling")));
    }

    [Fact]
    public void DestroyedBoardsTilesAndResetButtonNoLongerAnswer()
    {
        var board = new Board();
        var tile = board.Tile(52).GetComponent<InteractTrigger>();
        var reset = board.Find("ResetButton").GetComponent<InteractTrigger>();
        UnityEngine.Object.Destroy(board.gameObject);
        // The triggers are invoked after their board is destroyed; neither may select a tile or
        // hide the reset button.
        tile.onInteract.Invoke(board.player);
        reset.onInteract.Invoke(board.player);
        Assert.Equal("", board.Lit);
        Assert.True(board.Find("ResetButton").activeSelf);
    }
}
