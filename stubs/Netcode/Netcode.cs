// Stand-in for Unity Netcode for GameObjects, for one process that hosts a lobby: the server
// and its only local client. The netcode post-build patch is not run, so an RPC is a plain
// call: a ServerRpc runs on the host, a ClientRpc on the host's client.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new();

        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }

        void Awake() => Singleton = this;

        public bool StartHost()
        {
            // Starting a host only sets these flags and always succeeds here; in Netcode it starts
            // the transport and can fail.
            IsServer = IsListening = true;
            LocalClientId = 0;
            return true;
        }
    }

    public class NetworkConfig
    {
        public NetworkPrefabs Prefabs = new();
    }

    public class NetworkPrefabs
    {
        public readonly List<NetworkPrefab> Prefabs = new();
    }

    public class NetworkPrefab
    {
        public uint SourcePrefabGlobalObjectIdHash;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => NetworkObject != null && NetworkManager != null && NetworkObject.OwnerClientId == NetworkManager.LocalClientId;
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false) => IsSpawned = true;

        /// <summary>
        /// Ownership changes with no checks here; in Netcode only the server may change it, and
        /// only on a spawned object, or it throws.
        /// </summary>
        public void ChangeOwnership(ulong newOwnerClientId) => OwnerClientId = newOwnerClientId;
    }

    public struct NetworkBehaviourReference
    {
        NetworkBehaviour behaviour;

        public bool TryGet<T>(out T value) where T : NetworkBehaviour
        {
            value = behaviour as T;
            return value != null;
        }

        public static implicit operator NetworkBehaviourReference(NetworkBehaviour behaviour) => new() { behaviour = behaviour };
    }

    public struct NetworkObjectReference
    {
        NetworkObject networkObject;

        public bool TryGet(out NetworkObject value)
        {
            value = networkObject;
            return value != null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new() { networkObject = networkObject };

        public static implicit operator NetworkObjectReference(GameObject gameObject) =>
            gameObject.GetComponent<NetworkObject>() ?? throw new ArgumentException($"{gameObject.name} has no NetworkObject");
    }

    public enum RpcDelivery
    {
        Reliable,
        Unreliable
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
        public RpcDelivery Delivery = RpcDelivery.Reliable;
    }
}

namespace Unity.Netcode.Components
{
    // The plugin imports this namespace and uses nothing from it.
    internal static class Namespace
    {
    }
}
