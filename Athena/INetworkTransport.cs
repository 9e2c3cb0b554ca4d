namespace Athena;

/// <summary>
/// Moves whole packets between two ends.
/// </summary>
public interface INetworkTransport : IAsyncDisposable
{
    event Action OnDisconnect;

    int MaxPacketSize { get; }

    ValueTask SendAsync(ReadOnlyMemory<byte> packet, CancellationToken token);

    /// <summary>Receives one whole packet.</summary>
    ValueTask<ReadOnlyMemory<byte>> RecvAsync(CancellationToken token);
}
