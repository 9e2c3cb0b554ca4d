/*
 * Carries each packet as one binary WebSocket message. Sends go through a one-slot semaphore so
 * that concurrent callers never write frames at the same time. Receives gather fragments into one
 * array until the end of the message and cap the total at MaxPacketSize. Any send or receive
 * failure not caused by cancelling the caller's token raises OnDisconnect once and is then
 * rethrown. DisposeAsync tries a normal close while the socket is open, then disposes the socket.
 */
using System.Net.WebSockets;

namespace Athena.WebSockets;

/// <summary>
/// One binary WebSocket message a packet. Serves a client's ClientWebSocket and a server's accepted socket alike.
/// </summary>
public class AthenaWebSocketTransport(WebSocket socket) : INetworkTransport
{
    /// <summary>
    /// Serializes SendAsync calls, since a WebSocket allows only one outstanding send at a time.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Starts at 0 and becomes 1 on the first failure, so OnDisconnect fires at most once.
    /// </summary>
    private int _disconnected;

    public event Action OnDisconnect = () => { };

    public int MaxPacketSize => 64 * 1024;

    public async ValueTask SendAsync(ReadOnlyMemory<byte> packet, CancellationToken token)
    {
        await _sendLock.WaitAsync(token);
        try
        {
            // endOfMessage is true, so the whole packet goes out as a single message.
            await socket.SendAsync(packet, WebSocketMessageType.Binary, true, token);
        }
        catch (Exception) when (!token.IsCancellationRequested)
        {
            // Errors that come from cancelling the caller's token skip this and are rethrown
            // without marking the transport disconnected.
            Disconnected();
            throw;
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public async ValueTask<ReadOnlyMemory<byte>> RecvAsync(CancellationToken token)
    {
        var message = new MemoryStream();
        // One receive buffer per call. Each fragment is copied from it into message before the
        // next read reuses it.
        var buffer = new byte[MaxPacketSize];
        try
        {
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer.AsMemory(), token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // If the peer started the close, answer with our own close frame before
                    // reporting the connection as closed.
                    if (socket.State == WebSocketState.CloseReceived)
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely, "The other end closed the connection.");
                }
                // Checked before copying. For example, 40 KiB already gathered plus a 30 KiB
                // fragment is more than 65536 bytes, so the socket is closed with MessageTooBig.
                if (message.Length + result.Count > MaxPacketSize)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.MessageTooBig, null, CancellationToken.None);
                    throw new WebSocketException(WebSocketError.Faulted, $"A message is longer than the max packet size of {MaxPacketSize}.");
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                    return message.ToArray();
            }
        }
        catch (Exception) when (!token.IsCancellationRequested)
        {
            // Cancellation passes through here as it does in SendAsync; any other error marks the
            // transport disconnected.
            Disconnected();
            throw;
        }
    }

    private void Disconnected()
    {
        // Exchange returns the old value, so only the first caller sees 0 and raises the event.
        if (Interlocked.Exchange(ref _disconnected, 1) == 0)
            OnDisconnect();
    }

    public async ValueTask DisposeAsync()
    {
        // Close errors are swallowed so the socket is still disposed.
        if (socket.State == WebSocketState.Open)
        {
            try
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (Exception) { }
        }
        socket.Dispose();
    }
}
