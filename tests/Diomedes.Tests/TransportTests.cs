/*
 * Tests the WebSocket transport wrapper over a real loopback WebSocket pair from ConnectAsync.
 * Each test calls ConnectAsync first and closes its HttpListener at the end. The tests check that
 * packets arrive whole, including a fragmented message, that a message over MaxPacketSize is
 * refused, and that OnDisconnect fires once after the peer closes. Most waits are bounded by the
 * shared ten-second Timeout, so a hang fails the test instead of stalling it.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using Athena.WebSockets;

namespace Diomedes.Tests;

public class TransportTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    /// <summary>A WebSocket pair over loopback: a ClientWebSocket and the socket an HttpListener accepted.</summary>
    internal static async Task<(HttpListener Listener, WebSocket Server, ClientWebSocket Client)> ConnectAsync()
    {
        // Binding to port 0 lets the OS choose a free port. The probe is stopped so that
        // HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        var client = new ClientWebSocket();
        // The connect task is started but not awaited yet. Its handshake only finishes after the
        // server side accepts it below, so awaiting it here would just wait out the Timeout.
        var connect = client.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
        var context = await listener.GetContextAsync().WaitAsync(Timeout);
        var server = (await context.AcceptWebSocketAsync(null).WaitAsync(Timeout)).WebSocket;
        await connect.WaitAsync(Timeout);
        return (listener, server, client);
    }

    [Fact]
    public async Task PacketsArriveWhole()
    {
        var (listener, server, client) = await ConnectAsync();
        await using var serverTransport = new AthenaWebSocketTransport(server);
        await using var clientTransport = new AthenaWebSocketTransport(client);
        // Byte values wrap modulo 256 across the 5000 bytes, so a reordered or truncated packet
        // fails the equality check.
        var packet = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

        await clientTransport.SendAsync(packet, CancellationToken.None).AsTask().WaitAsync(Timeout);
        var received = await serverTransport.RecvAsync(CancellationToken.None).AsTask().WaitAsync(Timeout);
        Assert.Equal(packet, received.ToArray());

        // A message sent in fragments is joined into one packet.
        await server.SendAsync(packet.AsMemory(0, 100), WebSocketMessageType.Binary, false, CancellationToken.None);
        // The first frame carries 100 bytes and this one the other 4900 with endOfMessage true, so
        // the client sees one 5000-byte message.
        await server.SendAsync(packet.AsMemory(100), WebSocketMessageType.Binary, true, CancellationToken.None);
        received = await clientTransport.RecvAsync(CancellationToken.None).AsTask().WaitAsync(Timeout);
        Assert.Equal(packet, received.ToArray());

        listener.Close();
    }

    [Fact]
    public async Task AMessageLongerThanAPacketIsRefused()
    {
        var (listener, server, client) = await ConnectAsync();
        var clientTransport = new AthenaWebSocketTransport(client);
        var receive = clientTransport.RecvAsync(CancellationToken.None).AsTask();

        // Three half-size frames, none marked final, add up to 1.5 × MaxPacketSize. The transport
        // has to refuse the message before it ends.
        var half = new byte[clientTransport.MaxPacketSize / 2];
        for (var i = 0; i < 3; i++)
            await server.SendAsync(half, WebSocketMessageType.Binary, false, CancellationToken.None);

        await Assert.ThrowsAsync<WebSocketException>(() => receive.WaitAsync(Timeout));
        // The server reads the close frame the client transport sent back and expects the
        // MessageTooBig status.
        Assert.Equal(WebSocketCloseStatus.MessageTooBig, (await server.ReceiveAsync(new byte[1], CancellationToken.None).WaitAsync(Timeout)).CloseStatus);
        listener.Close();
    }

    [Fact]
    public async Task ClosingOneEndRaisesOnDisconnectOnce()
    {
        var (listener, server, client) = await ConnectAsync();
        var serverTransport = new AthenaWebSocketTransport(server);
        var clientTransport = new AthenaWebSocketTransport(client);
        // The count is incremented with Interlocked because the handler may run on another thread.
        var raised = 0;
        var disconnected = new TaskCompletionSource();
        serverTransport.OnDisconnect += () =>
        {
            Interlocked.Increment(ref raised);
            disconnected.TrySetResult();
        };

        var receive = serverTransport.RecvAsync(CancellationToken.None).AsTask();
        await clientTransport.DisposeAsync().AsTask().WaitAsync(Timeout);

        await Assert.ThrowsAsync<WebSocketException>(() => receive.WaitAsync(Timeout));
        await disconnected.Task.WaitAsync(Timeout);
        await Assert.ThrowsAnyAsync<WebSocketException>(() => serverTransport.RecvAsync(CancellationToken.None).AsTask().WaitAsync(Timeout));
        // This is checked after the second RecvAsync, so a second raise from that call would also
        // be counted.
        Assert.Equal(1, raised);

        await serverTransport.DisposeAsync();
        listener.Close();
    }
}
