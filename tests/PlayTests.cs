/*
 * Tests play through Board's commands: the spawned layout, selecting by side to move, the targets
 * each piece highlights, moves, undo, reset without animation, and rejection of bad boards by
 * UpdateBoardServerRpc. SetUp turns a FEN placement into two-digit piece codes and always leaves
 * white to move, so each position here starts with a white turn.
 */
using System.Linq;
using Xunit;

public class PlayTests
{
    [Fact]
    public void SpawnedBoardHasThePiecesOnTheirSquaresAndOnlyOccupiedTilesAnswer()
    {
        var board = new Board();

        Assert.Equal(Board.Start, board.Fen);
        Assert.Equal(3f, board.gameObject.transform.localScale.x);
        // Tiles are numbered row by row from a8, so 0–15 are ranks 8 and 7 and 48–63 are ranks 2
        // and 1; only these occupied tiles are active.
        Assert.Equal(Enumerable.Range(0, 16).Concat(Enumerable.Range(48, 16)), Enumerable.Range(0, 64).Where(i => board.Tile(i).activeSelf));
        // Tile 4 is e8 (black king), 36 is e4 (empty, no tip) and 52 is e2 (white pawn).
        Assert.Equal(
            new[] { "<color=black>King</color>: [LMB]", "", "<color=white>Pawn</color>: [LMB]" },
            new[] { 4, 36, 52 }.Select(i => board.Tile(i).GetComponent<InteractTrigger>().hoverTip));
    }

    [Fact]
    public void SelectingHighlightsThePieceOfTheSideToMoveAndAgainDeselects()
    {
        var board = new Board();
        // e4 is empty and e7 is black's while white is to move, so neither selects anything.
        board.chess.SelectTile(36);
        board.Play("e7");
        Assert.Equal("", board.Lit);
        board.Play("e2");
        Assert.Equal("e4 e3 e2", board.Lit);
        // Pressing e2 again deselects it; the g1 knight then lights f3, h3 and its own square.
        board.Play("e2", "g1");
        Assert.Equal("f3 h3 g1", board.Lit);
        board.Play("g1", "e2", "e4", "e7");
        // The g1 press first deselects the knight; after e2–e4 black is to move, so e7 now
        // selects.
        Assert.Equal("e7 e6 e5", board.Lit);
    }

    [Theory]
    [InlineData("e4", "d5 f5 e4")]
    [InlineData("a1", "a8 a7 a6 a5 a4 a3 a2 a1 b1 c1 d1")]
    [InlineData("b3", "d5 a4 c4 b3 a2 c2 d1")]
    [InlineData("d3", "a6 b5 d5 c4 d4 c3 d3 e3 f3 g3 h3 c2 d2 e2 b1 d1 f1")]
    [InlineData("e1", "d2 e2 f2 c1 d1 e1 f1 g1")]
    public void SelectedPieceHighlightsWhatItsRulesAllow(string square, string targets)
    {
        var board = new Board();
        // White: king e1, rooks a1 and h1, bishop b3, queen d3, pawn e4; black: king e8, pawns d5
        // and f5, knight e5. The e4 pawn is blocked by the knight and can only capture, the rook
        // stops at d1 before its own king, and the king's list includes c1 and g1 for castling.
        board.SetUp("4k3/8/8/3pnp2/4P3/1B1Q4/8/R3K2R");
        board.Play(square);
        Assert.Equal(targets, board.Lit);
    }

    [Fact]
    public void MovesCaptureCastleAndPromoteAndPassTheTurn()
    {
        var board = new Board();
        board.SetUp("r3k3/1P6/8/3p4/4P3/8/8/R3K2R");
        // e4 takes d5; black castles long (rook a8 to d8), white castles short (rook h1 to f1),
        // then the b7 pawn reaches b8 and becomes a queen.
        board.Play("e4", "d5");
        Assert.Equal("r3k3/1P6/8/3P4/8/8/8/R3K2R", board.Fen);
        board.Play("e8", "c8", "e1", "g1");
        Assert.Equal("2kr4/1P6/8/3P4/8/8/8/R4RK1", board.Fen);
        board.Play("c8", "d7", "b7", "b8");
        Assert.Equal("1Q1r4/3k4/8/3P4/8/8/8/R4RK1", board.Fen);
    }

    [Fact]
    public void UndoBringsBackTheLastBoardAndItsTurn()
    {
        var board = new Board();
        // Undo with no stored move keeps the start position.
        board.Play("undo");
        Assert.Equal(Board.Start, board.Fen);
        // Undo restores the position after e4 and gives the turn back to black, so e7 selects.
        board.Play("e2", "e4", "e7", "e5", "undo");
        Assert.Equal(Board.AfterE4, board.Fen);
        board.Play("e7");
        Assert.Equal("e7 e6 e5", board.Lit);
    }

    [Fact]
    public void UndoTurnedOffLeavesTheButtonDeadAndAHostThatRefusesSaysSo()
    {
        var board = new Board("[ChessMod]\nUndoMoves = false\n");
        var undo = board.Find("ResetMoveButton").GetComponent<InteractTrigger>();
        // With UndoMoves off, the undo trigger shows a config hint, and the undo command leaves
        // the board as it is.
        Assert.Equal("Activate ResetMove in .conf file.", undo.hoverTip);
        board.Play("e2", "e4", "undo");
        Assert.Equal(Board.AfterE4, board.Fen);
        // A direct undo request to a host that has undo off changes the tip to the refusal
        // message.
        board.chess.ResetMoveServerRpc();
        Assert.Equal("Host has disabled this option.", undo.hoverTip);
    }

    [Fact]
    public void ResetWithoutAnimationGivesTheStartWithWhiteToMoveAndNothingToUndo()
    {
        var board = new Board("[ChessMod.Animation]\nResetAnimation = false\n");
        board.Play("e2", "e4", "e7", "e5", "reset");
        Assert.Equal(Board.Start, board.Fen);
        // Without the animation, the reset is immediate and empties the move list.
        Assert.Empty(board.chess.moves);
        board.Play("e2");
        Assert.Equal("e4 e3 e2", board.Lit);

        // Another player's reset reaches the host as a reset message: the host's undo stack and
        // king-moved flags go with the old game.
        board.SetUp("4k3/8/8/8/8/8/8/R3K2R");
        board.Play("e1", "f1", "e8", "d8");
        board.chess.UpdateBoardServerRpc(Board.Position(Board.Start), "", false, true);
        board.Play("undo");
        Assert.Equal(Board.Start, board.Fen);
        board.SetUp("4k3/8/8/8/8/8/8/R3K2R");
        board.Play("e1");
        Assert.Equal("d2 e2 f2 c1 d1 e1 f1 g1", board.Lit);
    }

    [Fact]
    public void UpdateBoardRejectsMalformedBoardsAndMoreOfAPieceThanItsCapacity()
    {
        var board = new Board();
        string start = Board.Position(Board.Start);
        // Bad inputs: one square short, a non-digit character, code 13 (piece codes run 01–12),
        // and a ninth white pawn. Each is sent as the new board and as the previous board.
        foreach (string bad in new[] { start.Substring(2), "x" + start.Substring(1), "13" + start.Substring(2), Board.Position("rnbqkbnr/pppppppp/8/8/8/P7/PPPPPPPP/RNBQKBNR") })
        {
            board.chess.UpdateBoardServerRpc(bad, start, false);
            board.chess.UpdateBoardServerRpc(start, bad, false);
        }
        Assert.Equal(Board.Start, board.Fen);
        Assert.Empty(board.chess.moves);
    }
}
