// Stand-in for LethalLib, another maker's library for the game, which is not served: it registers
// network prefabs with the Netcode stand-in and records what is sold in the game's stores.
using System.Collections.Generic;
using LethalLib.Extras;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Extras
{
    public class UnlockableItemDef : ScriptableObject
    {
        public UnlockableItem unlockable = new UnlockableItem();
    }
}

namespace LethalLib.Modules
{
    public enum StoreType
    {
        Decor,
    }

    public static class NetworkPrefabs
    {
        public static void RegisterNetworkPrefab(GameObject prefab) => NetworkManager.Singleton.NetworkPrefabs.Add(prefab);
    }

    public static class Utilities
    {
        /// <summary>Changes nothing: the engine stand-in has no audio mixer, so there are no mixer groups to fix.</summary>
        public static void FixMixerGroups(GameObject prefab)
        {
        }
    }

    public static class Unlockables
    {
        /// <summary>What is sold, read by the game's part to fill its stores.</summary>
        public static readonly List<(UnlockableItemDef item, int price, StoreType store)> registered = new List<(UnlockableItemDef, int, StoreType)>();

        public static void RegisterUnlockable(UnlockableItemDef item, int price, StoreType store) => registered.Add((item, price, store));
    }
}
