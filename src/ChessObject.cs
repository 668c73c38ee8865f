/*
 * Runs a networked 3D chess board. An 8x8 enum grid, read as board[row, column] with tile number
 * row*8+column, is the game state, and a fixed pool of piece objects is moved to match it. A click
 * goes through SelectTile, which highlights legal squares, and then MoveTo, which edits the grid
 * and sends it as a 128-digit string to UpdateBoardServerRpc. The server stores the prior string
 * for undo, and UpdateBoardClientRpc applies the new one on every instance and passes the turn.
 * The reset button either throws the board with physics and rebuilds it after a delay, or resets
 * it at once.
 */
using System.Collections;
using System.Collections.Generic;
using ChessMod;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

internal class ChessObject : NetworkBehaviour
{
    /// <summary>
    /// Black pieces are 1 to 6 and white pieces are 7 to 12, so code tells colour by comparing with
    /// wP: below wP is black (or None), and wP and above is white. These values also index
    /// hoverTips and pieceCapacity and are what BoardToString writes, so the order matters. Size is
    /// 13 and sizes the per-type arrays.
    /// </summary>
    public enum ChessPiece { None, bP, bR, bN, bB, bQ, bK, wP, wR, wN, wB, wQ, wK, Size }
    /// <summary>
    /// Starting layout that InitBoard copies into board. Row 0 is black's back rank and row 7 is
    /// white's, so black starts on tiles 0 to 15 and white on tiles 48 to 63.
    /// </summary>
    private ChessPiece[,] boardDefault = new ChessPiece[,]
    {
        { ChessPiece.bR, ChessPiece.bN, ChessPiece.bB, ChessPiece.bQ, ChessPiece.bK, ChessPiece.bB, ChessPiece.bN, ChessPiece.bR },
        { ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP },
        { ChessPiece.wR, ChessPiece.wN, ChessPiece.wB, ChessPiece.wQ, ChessPiece.wK, ChessPiece.wB, ChessPiece.wN, ChessPiece.wR }
    };
    /// <summary>
    /// Live game state. The square board[7, 4], the white king at the start, is tile 7*8+4 = 60.
    /// </summary>
    public ChessPiece[,] board = new ChessPiece[,]
    {
        { ChessPiece.bR, ChessPiece.bN, ChessPiece.bB, ChessPiece.bQ, ChessPiece.bK, ChessPiece.bB, ChessPiece.bN, ChessPiece.bR },
        { ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP, ChessPiece.bP },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None, ChessPiece.None },
        { ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP, ChessPiece.wP },
        { ChessPiece.wR, ChessPiece.wN, ChessPiece.wB, ChessPiece.wQ, ChessPiece.wK, ChessPiece.wB, ChessPiece.wN, ChessPiece.wR }
    };
    private const ChessPiece bp = ChessPiece.bP;
    private const ChessPiece br = ChessPiece.bR;
    private const ChessPiece bn = ChessPiece.bN;
    private const ChessPiece bb = ChessPiece.bB;
    private const ChessPiece bq = ChessPiece.bQ;
    private const ChessPiece bk = ChessPiece.bK;
    private const ChessPiece wp = ChessPiece.wP;
    private const ChessPiece wr = ChessPiece.wR;
    private const ChessPiece wn = ChessPiece.wN;
    private const ChessPiece wb = ChessPiece.wB;
    private const ChessPiece wq = ChessPiece.wQ;
    private const ChessPiece wk = ChessPiece.wK;
    /// <summary>
    /// True between a first click on a piece and the next click, which either deselects it or moves
    /// it.
    /// </summary>
    private bool isPieceSelected;
    private bool isWhiteTurn = true;
    /// <summary>
    /// Destinations of the selected piece, plus the piece's own tile, so that tile stays shown and
    /// can be clicked again to deselect.
    /// </summary>
    private List<int> validTiles = new List<int>();
    /// <summary>
    /// Castling squares found for the selected king, also present in validTiles. MoveTo checks this
    /// list to know that a rook must move too.
    /// </summary>
    private List<int> validCastlingTiles = new List<int>();
    /// <summary>
    /// Selected tile and piece, set by DisplayValidMoves and read by MoveTo.
    /// </summary>
    private int tileSelected;
    private ChessPiece selected;
    /// <summary>
    /// Pools filled in Start. Each colour gets eight pawns and eight queens, and queens also show
    /// promoted pawns. Each colour gets two each of rooks, knights and bishops.
    /// </summary>
    public GameObject[] whitePawns, blackPawns, whiteQueens, blackQueens, whiteRooks, blackRooks, whiteKnights, blackKnights, whiteBishops, blackBishops;
    /// <summary>
    /// Rigidbodies of every pooled piece. They become non-kinematic for a flip, and InitBoard makes
    /// them kinematic again.
    /// </summary>
    public List<Rigidbody> rgPieces;
    public GameObject whiteKing, blackKing;
    public Material BlackMaterial, WhiteMaterial;
    public GameObject ChessBoardPrefab, KingPrefab, QueenPrefab, BishopPrefab, KnightPrefab, RookPrefab, PawnPrefab;
    /// <summary>
    /// Start and the redraw code index tiles, tilesMeshRenderer and tilesTrigger from 0 to 63, so
    /// each needs 64 entries in tile-number order.
    /// </summary>
    public GameObject[] tiles;
    public MeshRenderer[] tilesMeshRenderer;
    public InteractTrigger[] tilesTrigger;
    public Material blackMat, whiteMat;
    public GameObject chessBoard;
    /// <summary>
    /// Set once a king is off its home square, e8 for black or e1 for white, and cleared only by
    /// InitBoard. While a flag is set, that side is offered no castling.
    /// </summary>
    private bool isWKingMoved, isBKingMoved;
    /// <summary>
    /// Hover text for each piece value, indexed by the enum's int value. Entry 0 covers empty
    /// squares.
    /// </summary>
    private static string[] hoverTips = new string[]
    {
        "",
        "<color=black>Pawn</color>: [LMB]",
        "<color=black>Rook</color>: [LMB]",
        "<color=black>Knight</color>: [LMB]",
        "<color=black>Bishop</color>: [LMB]",
        "<color=black>Queen</color>: [LMB]",
        "<color=black>King</color>: [LMB]",
        "<color=white>Pawn</color>: [LMB]",
        "<color=white>Rook</color>: [LMB]",
        "<color=white>Knight</color>: [LMB]",
        "<color=white>Bishop</color>: [LMB]",
        "<color=white>Queen</color>: [LMB]",
        "<color=white>King</color>: [LMB]",
        "????",
    };
    /// <summary>
    /// Highest count of each piece value a board string may hold, indexed by enum value. The counts
    /// match the pool sizes, for example 8 for bQ because each queen pool has eight objects, and 64
    /// for None because every square may be empty. Update3DBoard takes one pooled object per
    /// occurrence of a value.
    /// </summary>
    private static readonly int[] pieceCapacity = new int[] { 64, 8, 2, 2, 2, 8, 1, 8, 2, 2, 2, 8, 1 };
    public AudioClip audioFlip;
    public AudioClip audioFloor;
    public AudioClip audioFloorPieces;
    private GameObject resetButton;
    private GameObject undoButton;
    private GameObject placementCollider;
    public float size;
    /// <summary>
    /// Used with ForceMode.VelocityChange, so at 1000 the board gains 1000 units per second of
    /// upward speed whatever its mass.
    /// </summary>
    public float forceFlip = 1000;
    /// <summary>
    /// Seconds after a flip before each instance rebuilds the board.
    /// </summary>
    public float timeToReset = 5;
    public bool doTheFlip = true;
    public bool canResetMoves = true;
    /// <summary>
    /// Undo stack of board strings, each one the position before a move. Only the server pushes and
    /// pops entries, and InitBoard clears the stack on every instance.
    /// </summary>
    public List<string> moves;
    /// <summary>
    /// Finds the child objects and wires the buttons. The reset button calls callFlipBoard when
    /// doTheFlip is set and ResetBoard otherwise. rgPieces is created here because Start fills it.
    /// </summary>
    private void Awake()
    {
        resetButton = transform.Find("ResetButton").gameObject;
        undoButton = transform.Find("ResetMoveButton").gameObject;
        placementCollider = transform.Find("PlacementCollider").gameObject;

        Debug.Log("ResetButton:" + resetButton);

        if (doTheFlip) {
            resetButton.GetComponent<InteractTrigger>().onInteract.AddListener(callFlipBoard);
        }
        else {
            resetButton.GetComponent<InteractTrigger>().onInteract.AddListener(ResetBoard);
        }

        if (canResetMoves) {
            undoButton.GetComponent<InteractTrigger>().onInteract.AddListener(ResetMove);
        } else {
            // Without undo, the button gets no listener and only shows this hover note.
            undoButton.GetComponent<InteractTrigger>().hoverTip = "Activate ResetMove in .conf file.";
        }

        // Uniform scale, so every child of this object scales with it, including the pieces Start
        // creates.
        transform.localScale = new Vector3(size, size, size);
        if (chessBoard == null) {
            chessBoard = transform.Find("chessBoard").gameObject;
        }
        Debug.Log("ResetButton:" + chessBoard);

        rgPieces = new List<Rigidbody>();
    }

    /// <summary>
    /// Undo button listener. The server decides whether undo is allowed.
    /// </summary>
    public void ResetMove(PlayerControllerB player)
    {
        ResetMoveServerRpc();
    }

    /// <summary>
    /// Runs on the server for any caller, since ownership is not required. With undo allowed, it
    /// pops the latest stored position and broadcasts it with the server's current isWhiteTurn, and
    /// clients take the opposite, which hands the move back. Example: after white moves,
    /// isWhiteTurn is false; undo sends false, so clients set isWhiteTurn to true. With undo off,
    /// clients are told to disable their button.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ResetMoveServerRpc()
    {
        // Does nothing when no network session is running. The other RPCs below use the same
        // guard.
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        if (canResetMoves) {
            // An empty stack leaves the board as it is.
            if (moves.Count > 0) {
                string updatedBoard = moves[moves.Count - 1];
                moves.RemoveAt(moves.Count - 1);
                UpdateBoardClientRpc(updatedBoard, isWhiteTurn);
            }
        }
        else {
            ResetMoveClientRpc(canResetMoves);
        }
    }

    /// <summary>
    /// Disables the undo button on this instance once the server reports undo is off. It replaces
    /// the hover text and removes every listener.
    /// </summary>
    [ClientRpc]
    public void ResetMoveClientRpc(bool canReset)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        if (!canReset) {
            InteractTrigger trigger = undoButton.GetComponent<InteractTrigger>();
            trigger.hoverTip = "Host has disabled this option.";
            trigger.onInteract.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Removes the reset button listeners added in Awake before the base cleanup.
    /// </summary>
    public override void OnDestroy()
    {
        transform.Find("ResetButton").GetComponent<InteractTrigger>().onInteract.RemoveAllListeners();
        base.OnDestroy();
    }
    /// <summary>
    /// Builds the piece pool once. Each object is created at the board's position as a child, given
    /// its colour material, and its Rigidbody is added to rgPieces. Knights get a rotation per
    /// colour, while all other pieces share one. The closing InitBoard puts them on their squares,
    /// so the prefabs, materials and tiles must be set before Start runs.
    /// </summary>
    private void Start()
    {
        Debug.Log("ChessObject.Start");
        // The board, and later every piece, gets AudibleCollision with its own clip.
        chessBoard.AddComponent<AudibleCollision>().soundOnCollision = audioFloor;
        whitePawns = new GameObject[8];
        blackPawns = new GameObject[8];
        // Eight queens per colour, the same as the pawn count, so every pawn can be shown as a
        // queen after promotion.
        whiteQueens = new GameObject[8];
        blackQueens = new GameObject[8];
        whiteRooks = new GameObject[2];
        blackRooks = new GameObject[2];
        whiteKnights = new GameObject[2];
        blackKnights = new GameObject[2];
        whiteBishops = new GameObject[2];
        blackBishops = new GameObject[2];
        tilesTrigger = new InteractTrigger[64];

        Vector3 pos = transform.position;
        Quaternion rotGeneric = Quaternion.Euler(-90, 90, 0);
        Quaternion rotBlackKnight = Quaternion.Euler(0, -90, 90);
        Quaternion rotWhiteKnight = Quaternion.Euler(0, 90, 90);

        for (int i = 0; i < 8; i++) {
            Debug.Log("ChessObject.Start, pawns and queens i:" + i);

            whitePawns[i] = Instantiate(PawnPrefab, pos, rotGeneric, transform);
            whitePawns[i].GetComponent<MeshRenderer>().material = whiteMat;
            rgPieces.Add(whitePawns[i].GetComponent<Rigidbody>());

            blackPawns[i] = Instantiate(PawnPrefab, pos, rotGeneric, transform);
            blackPawns[i].GetComponent<MeshRenderer>().material = blackMat;
            rgPieces.Add(blackPawns[i].GetComponent<Rigidbody>());

            whiteQueens[i] = Instantiate(QueenPrefab, pos, rotGeneric, transform);
            whiteQueens[i].GetComponent<MeshRenderer>().material = whiteMat;
            rgPieces.Add(whiteQueens[i].GetComponent<Rigidbody>());

            blackQueens[i] = Instantiate(QueenPrefab, pos, rotGeneric, transform);
            blackQueens[i].GetComponent<MeshRenderer>().material = blackMat;
            rgPieces.Add(blackQueens[i].GetComponent<Rigidbody>());
        }
        for (int i = 0; i < 2; i++) {
            Debug.Log("ChessObject.Start, other pieces i:" + i);
            whiteRooks[i] = Instantiate(RookPrefab, pos, rotGeneric, transform);
            whiteRooks[i].GetComponent<MeshRenderer>().material = whiteMat;
            rgPieces.Add(whiteRooks[i].GetComponent<Rigidbody>());
            blackRooks[i] = Instantiate(RookPrefab, pos, rotGeneric, transform);
            blackRooks[i].GetComponent<MeshRenderer>().material = blackMat;
            rgPieces.Add(blackRooks[i].GetComponent<Rigidbody>());

            whiteKnights[i] = Instantiate(KnightPrefab, pos, rotWhiteKnight, transform);
            whiteKnights[i].GetComponent<MeshRenderer>().material = whiteMat;
            rgPieces.Add(whiteKnights[i].GetComponent<Rigidbody>());
            blackKnights[i] = Instantiate(KnightPrefab, pos, rotBlackKnight, transform);
            blackKnights[i].GetComponent<MeshRenderer>().material = blackMat;
            rgPieces.Add(blackKnights[i].GetComponent<Rigidbody>());

            whiteBishops[i] = Instantiate(BishopPrefab, pos, rotGeneric, transform);
            whiteBishops[i].GetComponent<MeshRenderer>().material = whiteMat; 
            rgPieces.Add(whiteBishops[i].GetComponent<Rigidbody>());
            blackBishops[i] = Instantiate(BishopPrefab, pos, rotGeneric, transform);
            blackBishops[i].GetComponent<MeshRenderer>().material = blackMat; 
            rgPieces.Add(blackBishops[i].GetComponent<Rigidbody>());
        }

        whiteKing = Instantiate(KingPrefab, pos, rotGeneric, transform);
        whiteKing.GetComponent<MeshRenderer>().material = whiteMat;
        rgPieces.Add(whiteKing.GetComponent<Rigidbody>());
        blackKing = Instantiate(KingPrefab, pos, rotGeneric, transform);
        blackKing.GetComponent<MeshRenderer>().material = blackMat;
        rgPieces.Add(blackKing.GetComponent<Rigidbody>());

        for (int i = 0; i < 64; i++) {
            Debug.Log("ChessObject.Start, tiles:" + i);
            // Caches each tile's trigger so Update3DBoard can set its hover text.
            tilesTrigger[i] = tiles[i].GetComponent<InteractTrigger>();
        }
        foreach (var piece in rgPieces) {
            piece.gameObject.AddComponent<AudibleCollision>().soundOnCollision = audioFloorPieces;
        }
        InitBoard();
    }


    /// <summary>
    /// Resets this instance to the starting state. It freezes the board in its rest pose, clears
    /// undo history, gives white the move, restores the default layout, redraws, and clears the
    /// king-moved flags. Pieces become kinematic and get their start rotations back, which undoes a
    /// flip. Nothing is sent over the network from here.
    /// </summary>
    public void InitBoard(PlayerControllerB player = null)
    {
        // Place chessmen
        chessBoard.GetComponent<Rigidbody>().isKinematic = true;
        chessBoard.transform.localPosition = Vector3.zero;
        chessBoard.transform.localRotation = Quaternion.Euler(-90, 0, 0);

        moves.Clear();
        isWhiteTurn = true;

        // Clone gives a separate array, so moves edit board without touching boardDefault; a plain
        // assignment would share one array.
        board = (ChessPiece[,])boardDefault.Clone();

        Update3DBoard();
        UndisplayValidMoves();
        isWKingMoved = false;
        isBKingMoved = false;

        Quaternion rotGeneric = Quaternion.Euler(-90, 90, 0);
        Quaternion rotBlackKnight = Quaternion.Euler(0, -90, 90);
        Quaternion rotWhiteKnight = Quaternion.Euler(0, 90, 90);
        // Every piece gets the common rotation first, then the four knights get their colour's
        // rotation back.
        foreach (var piece in rgPieces) {
            piece.isKinematic = true;
            piece.transform.rotation = rotGeneric;
        }
        blackKnights[0].transform.localRotation = rotBlackKnight;
        blackKnights[1].transform.localRotation = rotBlackKnight;
        whiteKnights[0].transform.localRotation = rotWhiteKnight;
        whiteKnights[1].transform.localRotation = rotWhiteKnight;
    }
    /*
     W for White
     B for Black
     P for Pawn
     N for Knight
     K for King
     R for Rook
     Q for Queen
     B for Bishop 
     */

    public void SelectTile(int tile)
    {
        // Entry point for a tile click. Tile 52, for example, is x 4 and y 6. With a piece
        // selected, clicking its own tile deselects it and clicking a listed tile moves there.
        // With nothing selected, only a piece of the side to move can be picked.
        int x = tile % 8;
        int y = tile / 8;
        ChessPiece target = board[y, x];
        if (isPieceSelected) {
            // Checked before validTiles, because the selected tile is itself in that list.
            if (tileSelected == tile) {
                UndisplayValidMoves();
                return;
            }
            if (validTiles.Contains(tile)) {
                MoveTo(tile);
            } else {
                // A tile outside validTiles is only logged, and the selection stays.
                Debug.LogError("Imposible error on SelectTile.");
            }
        } else {
            if (target == ChessPiece.None) {
                return;
            }
            // White to move may only pick values from wP up; black may only pick values below wP.
            if (isWhiteTurn) {
                if (target < ChessPiece.wP) {
                    return;
                }
            } else if (target >= ChessPiece.wP) {
                return;
            }
            DisplayValidMoves(tile);
        }
    }

    /// <summary>
    /// Applies the selected move to the local board and sends it to the server with a snapshot of
    /// the position before it. isWhiteTurn goes along as the mover's colour, which clients flip to
    /// pass the turn. The local grid changes here, but pieces are redrawn only when the server's
    /// broadcast arrives.
    /// </summary>
    public void MoveTo(int tile)
    {
        /*
         W for White
         B for Black
         P for Pawn
         N for Knight
         K for King
         R for Rook
         Q for Queen
         B for Bishop 
         */
        string previousBoard = BoardToString();

        // Destination column and row; x0 and y0 are the source.
        int x = tile % 8;
        int y = tile / 8;

        int x0 = tileSelected % 8;
        int y0 = tileSelected / 8;

        if (selected == ChessPiece.bK) {
            if (validCastlingTiles.Contains(tile)) {
                // Tile 2 is c8, so the rook goes from a8, board[0,0], to d8, board[0,3]. Tile 6 is
                // g8, so the rook goes from h8 to f8. The white branch does the same on row 7 for
                // tiles 58 and 62.
                if (tile == 2) {
                    board[0, 0] = ChessPiece.None;
                    board[0, 3] = ChessPiece.bR;
                } else if (tile == 6) {
                    board[0, 7] = ChessPiece.None;
                    board[0, 5] = ChessPiece.bR;
                }
            }
        } else if (selected == ChessPiece.wK) {
            if (validCastlingTiles.Contains(tile)) {
                if (tile == 58) {
                    board[7, 0] = ChessPiece.None;
                    board[7, 3] = ChessPiece.wR;
                } else if (tile == 62) {
                    board[7, 7] = ChessPiece.None;
                    board[7, 5] = ChessPiece.wR;
                }
            }
        }
        // Cleared here so a castling entry cannot carry over into a later move.
        validCastlingTiles.Clear();

        // The source is emptied and the target overwritten, which is how a capture removes the
        // enemy piece.
        board[y0, x0] = ChessPiece.None;
        // A black pawn reaching row 7 or a white pawn reaching row 0 always becomes a queen.
        if (selected == ChessPiece.bP && y == 7) {
            board[y, x] = ChessPiece.bQ;
        } else if (selected == ChessPiece.wP && y == 0) {
            board[y, x] = ChessPiece.wQ;
        } else {
            board[y, x] = selected;
        }

        UpdateBoardServerRpc(BoardToString(), previousBoard, isWhiteTurn);
    }

    /// <summary>
    /// Records the selection and fills validTiles by piece type, starting with the piece's own
    /// tile. A queen combines the bishop and rook scans. PaintValidMoves then shows only those
    /// tiles.
    /// </summary>
    public void DisplayValidMoves(int tile)
    {
        int x = tile % 8;
        int y = tile / 8;
        ChessPiece target = board[y, x];
        isPieceSelected = true;
        tileSelected = tile;

        validTiles.Clear();
        selected = target;
        validTiles.Add(tile);
        switch (target) {
            case ChessPiece.bP:
            case ChessPiece.wP:
                displayPawn(x, y);
                break;
            case ChessPiece.bR:
            case ChessPiece.wR:
                displayRook(x, y);
                break;
            case ChessPiece.bN:
            case ChessPiece.wN:
                displayKnight(x, y);
                break;
            case ChessPiece.bB:
            case ChessPiece.wB:
                displayBishop(x, y);
                break;
            case ChessPiece.bQ:
            case ChessPiece.wQ:
                displayBishop(x, y);
                displayRook(x, y);
                break;
            case ChessPiece.bK:
            case ChessPiece.wK:
                displayKing(x, y);
                break;
            case ChessPiece.None:
                break;
        }
        if (validTiles.Count == 0) {
            isPieceSelected = false;
            return;
        }
        PaintValidMoves();
    }
    /// <summary>
    /// Hides every tile, then activates and highlights each tile in validTiles, so only the
    /// selection and its destinations are shown.
    /// </summary>
    private void PaintValidMoves()
    {
        foreach (GameObject tile in tiles) {
            tile.SetActive(false);
        }
        foreach (int i in validTiles) {
            tiles[i].SetActive(true);
            tilesMeshRenderer[i].enabled = true;
        }
    }
    /// <summary>
    /// Direction comes from isWhiteTurn, which matches the piece because only the mover's pieces
    /// can be selected. White moves toward row 0 (dir -1) and black toward row 7 (dir +1).
    /// Diagonals add only squares holding an enemy. Example: a white pawn on tile 52 (x 4, y 6)
    /// gets 44 and, if that is free, 36.
    /// </summary>
    private void displayPawn(int x, int y)
    {
        int dir = isWhiteTurn ? -1 : 1;

        // Frente
        if (y + dir < 8 && y + dir >= 0) // Revisión de rango
        {
            if (board[y + dir, x] == ChessPiece.None)
            {
                int newTile = ((y + dir) * 8) + x;
                validTiles.Add(newTile);
                // The start row is 6 for white and 1 for black. The second square is tested only
                // when the first one is empty.
                if ((isWhiteTurn && (y == 6)) || (!isWhiteTurn && (y == 1)))
                {
                    if (board[y + (dir*2), x] == ChessPiece.None)
                    {
                        validTiles.Add(newTile + (8 * dir));
                    }
                }
            }
        }
        // Left diagonal. The column check keeps x - 1 on the board, and an empty square there is
        // not a move.
        if (x > 0)
        {// Izquierda
            int newTile = ((y + dir) * 8) + (x - 1);
            ChessPiece target = board[y + dir, x - 1];
            if (target != ChessPiece.None) {
                if (isWhiteTurn)
                {
                    if (target < ChessPiece.wP)
                    {
                        validTiles.Add(newTile);
                    }
                }
                else if (target >= ChessPiece.wP)
                {
                    validTiles.Add(newTile);
                }
            }
        }
        if (x < 7)
        {// Derecha
            int newTile = ((y + dir) * 8) + (x + 1);
            ChessPiece target = board[y + dir, x + 1];
            if (target != ChessPiece.None) {
                if (isWhiteTurn) {
                    if (target < ChessPiece.wP) {
                        validTiles.Add(newTile);
                    }
                } else if (target >= ChessPiece.wP) {
                    validTiles.Add(newTile);
                }
            }
        }
    }

    /// <summary>
    /// Scans the four straight lines outward. Each scan stops at the first square checkBishopMove
    /// reports as not passable.
    /// </summary>
    private void displayRook(int x, int y)
    {
        for (int i = 1; i < 8; ++i)
        {
            if (!checkBishopMove(x + i, y)) { break; }
        }
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x - i, y)) { break; }
        }
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x, y+i)) { break; }
        }
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x, y-i)) { break; }
        }
    }
    /// <summary>
    /// Tries the eight L-shaped jumps. checkKnightMove drops off-board squares and squares holding
    /// the mover's own pieces.
    /// </summary>
    private void displayKnight(int x, int y)
    {
        checkKnightMove(x + 1, y - 2);
        checkKnightMove(x + 2, y - 1);
        checkKnightMove(x + 2, y + 1);
        checkKnightMove(x + 1, y + 2);
        checkKnightMove(x - 1, y + 2);
        checkKnightMove(x - 2, y + 1);
        checkKnightMove(x - 2, y - 1);
        checkKnightMove(x - 1, y - 2);
    }
    /// <summary>
    /// Same sliding scan as displayRook, along the four diagonals.
    /// </summary>
    private void displayBishop(int x, int y)
    {
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x + i, y + i)) { break; }
        }
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x + i, y - i)) { break; }
        }
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x - i, y - i)) { break; }
        }
        for (int i = 1; i < 8; ++i) {
            if (!checkBishopMove(x - i, y + i)) { break; }
        }
    }

    /// <summary>
    /// Adds the eight neighbouring squares with the single-square check, then any castling squares.
    /// Castling needs the king-moved flag clear, the king on its home square, a rook in the corner,
    /// and every square between them empty.
    /// </summary>
    private void displayKing(int x, int y)
    {
        // Original Checks
        checkKnightMove(x - 1, y - 1);
        checkKnightMove(x + 0, y - 1);
        checkKnightMove(x + 1, y - 1);

        checkKnightMove(x - 1, y + 0);
        checkKnightMove(x + 1, y + 0);

        checkKnightMove(x - 1, y + 1);
        checkKnightMove(x + 0, y + 1);
        checkKnightMove(x + 1, y + 1);

        // Rocking
        if (isWhiteTurn) {
            if (!isWKingMoved) {
                // Queen side: a rook on a1 with b1, c1 and d1 empty gives tile 7*8+2 = 58, which
                // is c1.
                if (board[7, 0] == ChessPiece.wR && board[7, 1] == ChessPiece.None && board[7, 2] == ChessPiece.None && board[7, 3] == ChessPiece.None &&
                    board[7, 4] == ChessPiece.wK) {
                    int tile = (7 * 8) + 2;
                    validTiles.Add(tile);
                    validCastlingTiles.Add(tile);
                }
                // King side: a rook on h1 with f1 and g1 empty gives tile 62, which is g1.
                if (board[7, 7] == ChessPiece.wR && board[7, 6] == ChessPiece.None && board[7, 5] == ChessPiece.None &&
                    board[7, 4] == ChessPiece.wK) {
                    int tile = (7 * 8) + 6;
                    validTiles.Add(tile);
                    validCastlingTiles.Add(tile);
                }
            }
        } else {
            if (!isBKingMoved) {
                if (board[0, 0] == ChessPiece.bR && board[0, 1] == ChessPiece.None && board[0, 2] == ChessPiece.None && board[0, 3] == ChessPiece.None &&
                    board[0, 4] == ChessPiece.bK) {
                    // Black's castling squares are on row 0, at tiles 2 and 6.
                    validTiles.Add(0 + 2);
                    validCastlingTiles.Add(0 + 2);
                }
                if (board[0, 7] == ChessPiece.bR && board[0, 6] == ChessPiece.None && board[0, 5] == ChessPiece.None &&
                    board[0, 4] == ChessPiece.bK) {
                    validTiles.Add(0 + 6);
                    validCastlingTiles.Add(0 + 6);
                }
            }
        }
    }

    /// <summary>
    /// Single-square test used by knights and kings. It adds the tile when the tile is on the board
    /// and is empty or holds an enemy. It returns nothing, so callers check every offset.
    /// </summary>
    private void checkKnightMove(int x, int y)
    {
        if (isInBoard(x, y)) {
            ChessPiece target = board[y, x];
            if (target == ChessPiece.None || isEnemy(target)) {
                validTiles.Add((y * 8) + x);
            }
        }
    }

    /// <summary>
    /// One step of a sliding scan, used by bishops, rooks and queens. An empty square is added and
    /// returns true, so the scan goes on. An enemy square is added but returns false, ending the
    /// scan after the capture. A square with the mover's own piece, or one off the board, returns
    /// false without being added.
    /// </summary>
    private bool checkBishopMove(int x, int y)
    {
        if (isInBoard(x, y)) {
            ChessPiece target = board[y, x];
            if (target == ChessPiece.None) {
                validTiles.Add((y * 8) + x);
                return true;
            } else if (isEnemy(target)) {
                validTiles.Add((y * 8) + x);
            }
        }
        return false;
    }

    private static bool isInBoard(int x, int y)
    {
        return x >= 0 && x < 8 && y >= 0 && y < 8;
    }

    /// <summary>
    /// Colour test against the side to move. For white, any value below wP counts as an enemy; for
    /// black, any value from wP up. Both callers test for None before calling this.
    /// </summary>
    private bool isEnemy(ChessPiece target)
    {
        return isWhiteTurn && target < ChessPiece.wP || !isWhiteTurn && target >= ChessPiece.wP;
    }

    /// <summary>
    /// Clears the selection and both move lists and turns off every highlight. It then activates
    /// exactly the tiles that hold a piece, so with nothing selected only occupied squares are
    /// shown.
    /// </summary>
    public void UndisplayValidMoves()
    {
        validTiles.Clear();
        validCastlingTiles.Clear();
        for (int i = 0; i < 64; i++) {
            tilesMeshRenderer[i].enabled = false;
        }
        isPieceSelected = false;
        int tileNumber = 0;
        for (int i = 0; i < 8; i++) {
            for (int j = 0; j < 8; j++) {
                tiles[tileNumber].SetActive((board[i, j] != ChessPiece.None));
                tileNumber++;
            }
        }
    }
    /// <summary>
    /// Writes the board row by row as two decimal digits per square, 128 characters in all.
    /// Example: the default black back rank becomes 0203040506040302 and the white one becomes
    /// 0809101112100908.
    /// </summary>
    public string BoardToString()
    {
        string boardString = "";
        for (int i = 0; i < 8; i++) {
            for (int j = 0; j < 8; j++) {
                int piece = (int)board[i, j];
                // Values under 10 get a leading zero, so every square takes exactly two
                // characters.
                boardString += (piece < 10 ? "0" : "") + piece;
            }
        }
        return boardString;
    }
    /// <summary>
    /// Accepts only a 128-character string of digit pairs. Each pair must be a value below 13, and
    /// no value may appear more often than pieceCapacity allows. Example: nine 01 pairs fail
    /// because count[1] reaches 9, above the 8 black pawns. A pair 13 fails because it is not below
    /// pieceCapacity.Length.
    /// </summary>
    private static bool IsValidBoardString(string value)
    {
        if (value == null || value.Length != 128) {
            return false;
        }
        int[] count = new int[pieceCapacity.Length];
        for (int pos = 0; pos < value.Length; pos += 2) {
            char tens = value[pos];
            char ones = value[pos + 1];
            if (tens < '0' || tens > '9' || ones < '0' || ones > '9') {
                return false;
            }
            int piece = ((tens - '0') * 10) + (ones - '0');
            // The increment runs only when the index is in range, because || skips its right side
            // once the left side is true.
            if (piece >= pieceCapacity.Length || ++count[piece] > pieceCapacity[piece]) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Reverses BoardToString, parsing two characters per square in the same row order. Its only
    /// caller, UpdateBoardClientRpc, validates the string first.
    /// </summary>
    public void StringToBoard(string updatedBoard)
    {
        int pos = 0;
        for (int i = 0; i < 8; i++) {
            for (int j = 0; j < 8; j++) {
                board[i, j] = (ChessPiece)int.Parse(updatedBoard.Substring(pos, 2));
                pos += 2;
            }
        }
    }

    /// <summary>
    /// Reset button listener when flipping is off. It resets this instance, then asks the server to
    /// broadcast the default board as a reset. previous is empty because resets are not stored, and
    /// false as the mover's colour makes clients set isWhiteTurn to true.
    /// </summary>
    public void ResetBoard(PlayerControllerB player)
    {
        InitBoard();
        UpdateBoardServerRpc(BoardToString(), "", false, true);
    }

    /// <summary>
    /// Server side of every move and reset, callable by any client. Both strings are validated
    /// first. A reset skips the check on previous because it sends an empty one.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void UpdateBoardServerRpc(string updatedBoard, string previous, bool isWhite, bool isReset = false)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        if (!IsValidBoardString(updatedBoard) || (!isReset && !IsValidBoardString(previous)))
            return;

        // A reset does not go on the undo stack. The stack itself is cleared inside InitBoard,
        // which UpdateBoardClientRpc runs on every player for a reset.
        if (!isReset) {
            moves.Add(previous);
        }
        UpdateBoardClientRpc(updatedBoard, isWhite, isReset);
    }

    /// <summary>
    /// Applies a board on every instance, the host included. A reset first runs InitBoard to clear
    /// history, flags and physics, then the string is loaded and drawn. The turn becomes the
    /// opposite of isWhite, the colour that just moved.
    /// </summary>
    [ClientRpc]
    public void UpdateBoardClientRpc(string updatedBoard, bool isWhite, bool isReset = false)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        if (!IsValidBoardString(updatedBoard))
            return;

        if (isReset) {
            InitBoard();
        }
        StringToBoard(updatedBoard);
        Update3DBoard();
        UndisplayValidMoves();
        // Example: white moves and sends true, so isWhiteTurn becomes false and black moves next.
        isWhiteTurn = !isWhite;
        isPieceSelected = false;
        // A king off its home square marks its side as moved. The flag stays set if the king
        // returns or an undo restores it; only InitBoard clears it.
        if (board[0, 4] != ChessPiece.bK) {
            isBKingMoved = true;
        }
        if (board[7, 4] != ChessPiece.wK) {
            isWKingMoved = true;
        }
    }
    /// <summary>
    /// Redraws from board. It hides every pooled piece and tile, then walks the squares in tile
    /// order, sets each tile's hover text from the piece value, and places the next unused object
    /// of that type. count[value] is how many of that value have been placed so far, so the third
    /// white pawn found uses whitePawns[2]. Each king has a single object.
    /// </summary>
    public void Update3DBoard()
    {
        /*
         * None = 0,
         bP = 1,
         bR = 2,
         bN = 3,
         bB = 4,
         bQ = 5,
         bK = 6,
         wP = 7,
         wR = 8,
         wN = 9,
         wB = 10,
         wQ = 11,
         wK = 12,
         Size = 13,
         */
        int[] count = new int[(int)ChessPiece.Size]; // Contador de piezas. Corresponde a la piezas de la lista.
        int tileNumber = 0; // Por cada tilde en el tablero que recorro.
        Debug.Log("Pawns & Queens");
        for (int i = 0; i < 8; i++) {
            whitePawns[i].SetActive(false);
            blackPawns[i].SetActive(false);
            whiteQueens[i].SetActive(false);
            blackQueens[i].SetActive(false);
        }
        Debug.Log("Other pieces");
        for (int i = 0; i < 2; i++) {
            whiteRooks[i].SetActive(false);
            blackRooks[i].SetActive(false);
            whiteKnights[i].SetActive(false);
            blackKnights[i].SetActive(false);
            whiteBishops[i].SetActive(false);
            blackBishops[i].SetActive(false);
        }
        blackKing.SetActive(false);
        whiteKing.SetActive(false);
        Debug.Log("Loop Board:");
        foreach (GameObject tile in tiles) {
            tile.SetActive(false);
        }
        for (int i = 0; i < 8; i++) {
            for (int j = 0; j < 8; j++) {
                ChessPiece pieceType = board[i, j];
                int pieceTypeNumber = (int)pieceType;
                Debug.Log($"[{i},{j}] n({pieceTypeNumber.ToString()}) k({tileNumber})");
                tilesTrigger[tileNumber].hoverTip = hoverTips[pieceTypeNumber];
                switch (board[i, j]) {
                    case ChessPiece.bP:
                        PlacePiece(blackPawns[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.bR:
                        PlacePiece(blackRooks[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.bN:
                        PlacePiece(blackKnights[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.bB:
                        PlacePiece(blackBishops[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.bQ:
                        PlacePiece(blackQueens[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.bK:
                        PlacePiece(blackKing, tileNumber);
                        break;
                    case ChessPiece.wP:
                        PlacePiece(whitePawns[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.wR:
                        PlacePiece(whiteRooks[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.wN:
                        PlacePiece(whiteKnights[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.wB:
                        PlacePiece(whiteBishops[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.wQ:
                        PlacePiece(whiteQueens[count[pieceTypeNumber]], tileNumber);
                        break;
                    case ChessPiece.wK:
                        PlacePiece(whiteKing, tileNumber);
                        break;
                    case ChessPiece.None:
                        break;
                }
                // count also rises for None, but that entry is never used as a pool index.
                count[pieceTypeNumber]++;
                tileNumber++;
            }
        }
    }
    /// <summary>
    /// Shows the piece and its tile and copies the tile's local position to the piece. Activating
    /// the tile here is what makes occupied tiles visible after a redraw.
    /// </summary>
    private void PlacePiece(GameObject piece, int tile)
    {
        Debug.Log("PlacePiece called with " + piece.name + " on tile " + tile);
        if (!piece.activeSelf) {
            piece.SetActive(true);
        }
        tiles[tile].SetActive(true);
        piece.transform.localPosition = tiles[tile].transform.localPosition;
    }

    // Device
    public void callFlipBoard(PlayerControllerB player)
    {
        // Reset button listener when flipping is on. The clicking player's position sets the
        // direction the board is thrown.
        FlipBoardServerRpc(player.transform.position);
    }
    [ServerRpc(RequireOwnership = false)]
    public void FlipBoardServerRpc(Vector3 playerPos)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // The server's own doTheFlip decides whether every client flips or every client resets.
        if (doTheFlip) {
            FlipBoardClientRpc(playerPos);
        }
        else {
            // With flipping off, the host resets and then sends false with the reset, so every
            // client resets too and white moves first.
            InitBoard();
            UpdateBoardClientRpc(BoardToString(), false, true);
        }
    }
    [ClientRpc]
    public void FlipBoardClientRpc(Vector3 playerPos)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Each instance runs the throw and its timed reset by itself.
        FlipTheBoard(playerPos, timeToReset);
    }
    /// <summary>
    /// Throws the board away from the player and schedules the rebuild. Example: with the player 2
    /// units along -x from the board at equal height, the direction is (2,1,0) normalised, about
    /// (0.89, 0.45, 0). The reset button and placement collider stay hidden until WaitToReset
    /// restores them.
    /// </summary>
    public void FlipTheBoard(Vector3 playerPos, float time)
    {
        // force vector 
        ChessFlip((transform.position - playerPos + Vector3.up).normalized); // Aplicar vector de fuerza
        StartCoroutine(WaitToReset(time)); // Iniciar contador.
        resetButton.SetActive(false);
        placementCollider.SetActive(false);
    }
    public void ChessFlip(Vector3 dir)
    {
        // Makes the board and every piece physical, then gives the board an upward speed of
        // forceFlip and a spin about dir. With VelocityChange, the result does not depend on mass.
        Rigidbody rg = chessBoard.GetComponent<Rigidbody>();

        //activate physic
        rg.isKinematic = false;

        Vector3 at = dir;
        at.y = 1f;
        at.Normalize();
        at = transform.position - at;

        rg.AddForce(Vector3.up * forceFlip, ForceMode.VelocityChange);
        rg.AddTorque(dir * forceFlip, ForceMode.VelocityChange);

        foreach (var piece in rgPieces) {
            piece.isKinematic = false;
        }
    }

    /// <summary>
    /// After the given seconds, rebuilds the board with InitBoard, which makes everything kinematic
    /// again. It then restores the button and collider that FlipTheBoard hid.
    /// </summary>
    private IEnumerator WaitToReset(float time)
    {
        yield return new WaitForSeconds(time);
        InitBoard();
        resetButton.SetActive(true);
        placementCollider.SetActive(true);
    }
}
