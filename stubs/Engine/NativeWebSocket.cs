// Stand-in for the NativeWebSocket package: not its code, only the members that src/ calls, over
// System.Net.WebSockets.ClientWebSocket. Incoming messages wait in a queue until DispatchMessageQueue hands
// them to OnMessage; sends go out one at a time in the order they were asked for.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public class WebSocket
    {
        readonly Uri uri;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();
        Task sending = Task.CompletedTask;

        public event Action OnOpen;
        public event Action<byte[]> OnMessage;
        public event Action<string> OnError;
        /// <summary>
        /// OnClose carries the close status as a plain int in this stub, where the NativeWebSocket
        /// package passes its WebSocketCloseCode enum.
        /// </summary>
        public event Action<int> OnClose;

        public WebSocket(string url)
        {
            uri = new Uri(url);
        }

        /// <summary>Opens the socket, then receives until it closes; ends after OnClose.</summary>
        public async Task Connect()
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
                OnOpen?.Invoke();
                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (socket.State == WebSocketState.Open)
                {
                    var received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(buffer, 0, received.Count);
                    if (received.EndOfMessage)
                    {
                        messages.Enqueue(message.ToArray());
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClose?.Invoke((int)(socket.CloseStatus ?? WebSocketCloseStatus.Empty));
        }

        public void DispatchMessageQueue()
        {
            while (messages.TryDequeue(out var message))
            {
                OnMessage?.Invoke(message);
            }
        }

        public Task SendText(string message)
        {
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
            sending = sending.ContinueWith(_ => socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None), TaskScheduler.Default).Unwrap();
            return sending;
        }

        public Task Close()
        {
            return socket.State == WebSocketState.Open
                ? socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)
                : Task.CompletedTask;
        }
    }
}
