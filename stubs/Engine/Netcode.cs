// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, not served here): NetworkManager.Singleton holding whether this
// process is server/host/client (set by the game stand-in's StartHost/StartClient), NetworkBehaviour with IsServer/IsHost/
// IsClient/IsOwner/NetworkObject and the `__rpc_exec_stage` field that generated RPC code sets, NetworkObject spawning.
// No packets travel: every RPC body runs locally.
namespace Unity.Netcode
{
    using UnityEngine;

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening => IsServer || IsClient;
        public bool IsConnectedClient => IsClient;
        public bool ShutdownInProgress { get; private set; }
        public ulong LocalClientId { get; private set; }
        public const ulong ServerClientId = 0;
        public readonly List<ulong> ConnectedClientsIds = new();
        public event Action<ulong> OnClientConnectedCallback, OnClientDisconnectCallback;
        public event Action OnServerStarted;

        private void Awake() => Singleton = this;
        private void OnDestroy() { if (Singleton == this) Singleton = null; }

        public bool StartHost()
        {
            IsServer = IsHost = IsClient = true;
            LocalClientId = ServerClientId;
            ConnectedClientsIds.Clear();
            ConnectedClientsIds.Add(ServerClientId);
            OnServerStarted?.Invoke();
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        public bool StartClient()
        {
            IsClient = true;
            LocalClientId = 1;
            IsServer = IsHost = false;
            OnClientConnectedCallback?.Invoke(LocalClientId);
            return true;
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            var wasClient = IsClient;
            IsServer = IsHost = IsClient = false;
            ConnectedClientsIds.Clear();
            if (wasClient) OnClientDisconnectCallback?.Invoke(LocalClientId);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public ulong NetworkObjectId => (ulong)GetInstanceID();
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsOwnedByServer => OwnerClientId == NetworkManager.ServerClientId;
        public void Spawn(bool destroyWithScene = false) => IsSpawned = true;
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) { OwnerClientId = clientId; IsSpawned = true; }
        public void ChangeOwnership(ulong clientId) => OwnerClientId = clientId;
        public void RemoveOwnership() => OwnerClientId = NetworkManager.ServerClientId;
        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) throw new NotServerException("Object is not spawned");
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
        public bool TrySetParent(Transform parent, bool worldPositionStays = true) { transform.SetParent(parent, worldPositionStays); return true; }
    }

    public class NotServerException : Exception { public NotServerException(string message) : base(message) { } }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public enum __RpcExecStage { None = 0, Server = 1, Client = 2 }

        // Set by generated RPC code while an RPC body runs on the receiving side (the game stand-in sets it around RPC bodies).
        public __RpcExecStage __rpc_exec_stage = __RpcExecStage.None;

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>(true);
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
        public bool IsClient => NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient;
        public bool IsOwner => NetworkObject != null ? NetworkObject.IsOwner : IsServer;
        public bool IsOwnedByServer => NetworkObject == null || NetworkObject.IsOwnedByServer;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    public enum RpcDelivery { Reliable, Unreliable }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
        public RpcDelivery Delivery;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
        public RpcDelivery Delivery;
    }
}
