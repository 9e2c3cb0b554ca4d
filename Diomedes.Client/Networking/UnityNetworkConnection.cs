/*
 * Packet connection over a transport, split between background loops and a pump the owner calls.
 * RunAsync starts a send loop that, when signalled, drains a queue of pooled buffers, and a
 * receive loop that writes each incoming message to a file and queues a copy. RunThroughQueue
 * reads each queued message's packet id and dispatches it to the handler registered for it,
 * reporting handler failures through OnException. A transport disconnect fires the registered
 * disconnect callbacks, then OnDisconnect.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Diomedes.Shared.Packets;

namespace Athena.Unity 
{
	public class UnityNetworkConnection : INetworkConnection, IAsyncDisposable
	{
		private readonly INetworkTransport _transport;
		private readonly ArrayPool<byte> _pool = ArrayPool<byte>.Shared;
		private readonly ConcurrentQueue<QueuedPacket> _sendQueue = new ConcurrentQueue<QueuedPacket>();
		/// <summary>
		/// Capacity 1: several SendBuffer calls collapse into one wakeup, and the send loop drains
		/// everything queued before waiting again.
		/// </summary>
		private readonly SemaphoreSlim _sendSignal = new SemaphoreSlim(0, 1);
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
		private readonly Dictionary<PacketID, PacketHandlerDelegate> _handlers = new Dictionary<PacketID, PacketHandlerDelegate>();

		/// <summary>
		/// Collects the disconnect callbacks added by Register; it receives this connection and
		/// fires before the public OnDisconnect.
		/// </summary>
		private event Action<INetworkConnection> _onDisconnect = _ => { };
		public event Action OnDisconnect = () => { };
		public event Action<Exception> OnException = _ => { };

		private ConcurrentQueue<byte[]> _queuedPackets = new ConcurrentQueue<byte[]>();

		private System.IO.FileStream _file = new(System.IO.Path.Combine(BepInEx.Paths.GameRootPath, "test.bin"), System.IO.FileMode.Create);

		public IUnknownPacketLogger UnknownPacketLogger { get; init; } = NoOpUnknownPacketLogger.Instance;

		public UnityNetworkConnection(INetworkTransport transport) {
			_transport = transport;
			_transport.OnDisconnect += () => {
				_onDisconnect(this);
				OnDisconnect();
			};
		}

		public Task RunAsync() {
			var sendTask = SendLoopAsync(_cts.Token);
			var receiveTask = ReceiveLoopAsync(_cts.Token);
			return Task.WhenAll(sendTask, receiveTask);
		}

		private async Task SendLoopAsync(CancellationToken token) {
			while (!token.IsCancellationRequested) {
				await _sendSignal.WaitAsync(token);
				// Each buffer goes back to the pool after its send, even when sending throws.
				while (_sendQueue.TryDequeue(out var queued)) {
					try {
						await _transport.SendAsync(queued.Buffer.AsMemory(0, queued.Size), token);
					} finally {
						_pool.Return(queued.Buffer);
					}
				}
			}
		}

		private async Task ReceiveLoopAsync(CancellationToken token) {
			while (!token.IsCancellationRequested) {
				var data = await _transport.RecvAsync(token);
				await _file.WriteAsync(data);
				await _file.FlushAsync();
				// ToArray copies the received bytes into an array the queue owns.
				_queuedPackets.Enqueue(data.ToArray());
			}
		}

		/// <summary>
		/// Rented buffers are at least MaxPacketSize long and may be longer, so pass the used
		/// length to SendBuffer.
		/// </summary>
		public byte[] RentBuffer() {
			return _pool.Rent(_transport.MaxPacketSize);
		}

		/// <summary>
		/// Takes ownership of the buffer: the send loop returns it to the pool after sending, so
		/// the caller must not reuse it.
		/// </summary>
		public void SendBuffer(byte[] buffer, int size) {
			_sendQueue.Enqueue(new QueuedPacket(buffer, size));
			// Released only at count 0, since a second release would exceed the semaphore's
			// maximum of 1 and throw.
			if (_sendSignal.CurrentCount == 0) {
				_sendSignal.Release();
			}
		}

		public void Register(PacketRegister register) {
			foreach (var (packetId, handler) in register.handlers) {
				// Dictionary.Add throws on a duplicate, so a packet id can have only one
				// registered handler at a time.
				_handlers.Add(packetId, handler);
			}
			foreach (var callback in register.disconnectCallbacks) {
				_onDisconnect += callback;
			}
		}

		public void Unregister(PacketRegister register) {
			foreach (var packetId in register.handlers.Keys) {
				_handlers.Remove(packetId);
			}
			foreach (var callback in register.disconnectCallbacks) {
				_onDisconnect -= callback;
			}
		}

		/// <summary>
		/// Cancels both loops before disposing the transport.
		/// </summary>
		public ValueTask DisposeAsync() {
			_cts.Cancel();
			_sendSignal.Dispose();
			_file.Dispose();
			return _transport.DisposeAsync();
		}

		/// <summary>
		/// Handlers start on whichever thread calls this. The packet id is read from the front of
		/// each message and the rest is left in the reader for the handler. A handler whose task
		/// hasn't finished is awaited on the thread pool, so its later failure still reaches
		/// OnException.
		/// </summary>
		public void RunThroughQueue() {
			while (_queuedPackets.TryDequeue(out var packet)) {
				using var ms = new System.IO.MemoryStream(packet);
				using var r = new System.IO.BinaryReader(ms);
				var packetId = r.ReadPacketID();
				if (_handlers.TryGetValue(packetId, out var handler)) {
					try {
						var task = handler(r, this);
						if (!task.IsCompletedSuccessfully) {
							_ = Task.Run(async () => {
								try {
									await task;
								} catch (Exception innerEx) {
									OnException(innerEx);
								}
							});
						}
					} catch (Exception ex) {
						// log/handle
						OnException(ex);
					}
				} else {
					// Messages with an unknown id are only logged and then dropped.
					UnknownPacketLogger.Log(packetId);
				}
			}
		}
	}
}
