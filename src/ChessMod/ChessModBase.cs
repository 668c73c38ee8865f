/*
 * Sets up a chess board as a buyable decoration when the plugin loads. Awake first runs the
 * assembly's network initialisers, then binds four config values and loads the board, pieces,
 * materials and sounds from an asset bundle next to the plugin's DLL. It attaches a ChessObject to
 * the board prefab and fills it with those assets and settings, and gives each tile a
 * TileChessEvent that knows its index. Finally it registers the prefab for networking, lists it in
 * the store and applies this assembly's Harmony patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LethalLib.Extras;
using LethalLib.Modules;
using System;
using System.IO;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

namespace ChessMod
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class ChessModBase : BaseUnityPlugin
    {
        private readonly Harmony harmony = new Harmony(modGUID);
        private const string modGUID = "BranoRex.ChessMod";
        private const string modName = "Chess Mod";
        private const string modVersion = "1.0.2";
        public static ChessModBase Instance;
        internal ManualLogSource mls;

        private void Awake()
        {
            // Runs the network setup methods before anything else in this assembly is registered
            // or patched.
            NetcodePatcher();
            // Only the first instance to wake is kept as the shared Instance; later ones leave it
            // unchanged.
            if (Instance == null)
            {
                Instance = this;
            }

            this.mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);
            this.mls.LogInfo("Chess Mod awakened.");
            // Each Bind reads the entry from the plugin's config file, or creates it with the
            // given default. The values are read once below, so edits after load do not reach the
            // prefab.
            this.size = base.Config.Bind<float>("ChessMod", "Size", 3f, "If you want it smaller, I sugest 2");
            this.canUndoButton = base.Config.Bind<bool>("ChessMod", "UndoMoves", true, "If it is alowed to undo a move (host has priority)");
            this.resetAnimation = base.Config.Bind<bool>("ChessMod.Animation", "ResetAnimation", true, "false will reset the board without animation.");
            this.timeForReset = base.Config.Bind<float>("ChessMod.Animation", "TimeAnimation", 4f, "The time it takes from you press the reset to when the board resets. (unused when ResetAnimation is false)");
            // The bundle is looked up in the same folder as this DLL.
            AssetBundle assetBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "chessmod_fenlevik"));
            UnlockableItemDef unlockableItemDef = assetBundle.LoadAsset<UnlockableItemDef>("Assets/Items/Chess/ChessUnlockable.asset");
            GameObject prefabObject = unlockableItemDef.unlockable.prefabObject;
            GameObject pawnPrefab = assetBundle.LoadAsset<GameObject>("Assets/Items/Chess/Pieces/Pawn.001.prefab");
            GameObject queenPrefab = assetBundle.LoadAsset<GameObject>("Assets/Items/Chess/Pieces/Queen.001.prefab");
            GameObject kingPrefab = assetBundle.LoadAsset<GameObject>("Assets/Items/Chess/Pieces/King.002.prefab");
            GameObject bishopPrefab = assetBundle.LoadAsset<GameObject>("Assets/Items/Chess/Pieces/Bishop.001.prefab");
            GameObject knightPrefab = assetBundle.LoadAsset<GameObject>("Assets/Items/Chess/Pieces/Knight.001.prefab");
            GameObject rookPrefab = assetBundle.LoadAsset<GameObject>("Assets/Items/Chess/Pieces/Rook.001.prefab");
            Material blackMat = assetBundle.LoadAsset<Material>("Assets/Items/Chess/Black.mat");
            Material whiteMat = assetBundle.LoadAsset<Material>("Assets/Items/Chess/White.mat");
            AudioClip audioFloor = assetBundle.LoadAsset<AudioClip>("Assets/Items/Chess/BoardHitFloor.ogg");
            AudioClip audioFloorPieces = assetBundle.LoadAsset<AudioClip>("Assets/Items/Chess/ChessPieceFalling.ogg");
            AudioClip audioFlip = assetBundle.LoadAsset<AudioClip>("Assets/Items/Chess/BoardFlip.ogg");
            // The component goes on the prefab itself, so every spawned board starts with these
            // assets and settings.
            ChessObject chessObject = prefabObject.AddComponent<ChessObject>();
            chessObject.PawnPrefab = pawnPrefab;
            chessObject.BishopPrefab = bishopPrefab;
            chessObject.QueenPrefab = queenPrefab;
            chessObject.KnightPrefab = knightPrefab;
            chessObject.RookPrefab = rookPrefab;
            chessObject.KingPrefab = kingPrefab;
            chessObject.blackMat = blackMat;
            chessObject.whiteMat = whiteMat;
            chessObject.audioFlip = audioFlip;
            chessObject.audioFloor = audioFloor;
            chessObject.audioFloorPieces = audioFloorPieces;
            chessObject.size = this.size.Value;
            chessObject.timeToReset = this.timeForReset.Value;
            chessObject.doTheFlip = this.resetAnimation.Value;
            chessObject.canResetMoves = this.canUndoButton.Value;
            // With no Tiles child, Awake returns before the prefab is registered or the unlockable
            // is added, so the item never reaches the store.
            Transform tilesTransform = prefabObject.transform.Find("Tiles");
            if (tilesTransform == null)
            {
                this.mls.LogError("No tiles found");
                return;
            }
            // Both arrays are indexed by the tile's child name, so a child named "12" fills slot
            // 12. A name that is not a number, or a number outside 0 to 63, throws.
            chessObject.tiles = new GameObject[64];
            chessObject.tilesMeshRenderer = new MeshRenderer[64];
            try
            {
                foreach (Transform tileTransform in tilesTransform)
                {
                    // A throw ends the loop at that tile. Tiles handled before it keep their
                    // handlers, later ones get none, and loading goes on after the error is
                    // logged.
                    int tileIndex = int.Parse(tileTransform.name);
                    chessObject.tiles[tileIndex] = tileTransform.gameObject;
                    chessObject.tilesMeshRenderer[tileIndex] = tileTransform.gameObject.GetComponent<MeshRenderer>();
                    TileChessEvent tileChessEvent = tileTransform.gameObject.AddComponent<TileChessEvent>();
                    tileChessEvent.chessObject = chessObject;
                    tileChessEvent.tile = tileIndex;
                }
            }
            catch (Exception ex)
            {
                this.mls.LogError(ex.Message);
            }
            // The prefab must be registered with the network before a board can be spawned for all
            // players.
            NetworkPrefabs.RegisterNetworkPrefab(prefabObject);
            Utilities.FixMixerGroups(prefabObject);
            // Adds the board to the decor store at a price of 1.
            Unlockables.RegisterUnlockable(unlockableItemDef, 1, StoreType.Decor);
            Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly());
            this.mls.LogInfo("Chess Mod loaded.");
        }

        /// <summary>
        /// Calls the non-public methods marked RuntimeInitializeOnLoadMethod in every type of this
        /// assembly, passing no instance and no arguments.
        /// </summary>
        private static void NetcodePatcher()
        {
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (methodInfo.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length != 0)
                    {
                        methodInfo.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// These entries stay on the plugin after Awake, but only their values at load time are
        /// copied to the prefab.
        /// </summary>
        private ConfigEntry<float> size;
        private ConfigEntry<float> timeForReset;
        private ConfigEntry<bool> resetAnimation;
        private ConfigEntry<bool> canUndoButton;
    }
}
