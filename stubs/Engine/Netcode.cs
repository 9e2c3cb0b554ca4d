// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, not served here): NetworkManager.Singleton holding whether this
// process is server/host/client (set by the game stand-in's StartHost/StartClient), NetworkBehaviour with IsServer/IsHost/
// IsOwner/NetworkObject and the `__rpc_exec_stage` field that generated RPC code sets, NetworkObject spawning.
// No packets travel: every RPC body runs locally, and every object is owned by the server.
namespace Unity.Netcode
{
    using UnityEngine;

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public event Action<ulong> OnClientConnectedCallback, OnClientDisconnectCallback;

        private void Awake() => Singleton = this;
        private void OnDestroy() { if (Singleton == this) Singleton = null; }

        public bool StartHost()
        {
            IsServer = IsHost = IsClient = true;
            LocalClientId = 0;
            OnClientConnectedCallback?.Invoke(0);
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
            if (wasClient) OnClientDisconnectCallback?.Invoke(LocalClientId);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        public bool IsOwner => NetworkManager.Singleton != null && NetworkManager.Singleton.LocalClientId == 0;
        public void Spawn(bool destroyWithScene = false) => IsSpawned = true;
        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) throw new NotServerException("Object is not spawned");
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public class NotServerException : Exception { public NotServerException(string message) : base(message) { } }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public enum __RpcExecStage { None = 0, Server = 1, Client = 2 }

        // Set by generated RPC code while an RPC body runs on the receiving side; it stays None here, where RPC bodies run in the caller.
        public __RpcExecStage __rpc_exec_stage = __RpcExecStage.None;

        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>(true);
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
        public bool IsOwner => NetworkObject != null ? NetworkObject.IsOwner : IsServer;
        public virtual void OnDestroy() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}
