// Stand-in for Unity Netcode for GameObjects (Unity.Netcode), not the library: one host that is the
// server and its own client, so an RPC is a plain call whose body runs in place once the host
// listens. Only the members that are called.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public static NetworkManager Singleton { get; } = new NetworkManager();

        public bool IsListening { get; private set; }

        /// <summary>The prefabs that may be spawned; they must be added before the host starts.</summary>
        public List<GameObject> NetworkPrefabs { get; } = new List<GameObject>();

        public void StartHost() => IsListening = true;
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public virtual void OnDestroy()
        {
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public void Spawn()
        {
            if (!NetworkManager.Singleton.IsListening)
            {
                throw new InvalidOperationException("Start the host before spawning a network object.");
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }
}
