// Stand-in for the game's server: not its code, a minimal ASP.NET Core app written from what src/ sends and
// reads. Users and rooms are kept in memory. It listens on localhost:3713 unless --urls says otherwise.
// The players' devices are played with curl: POST /rooms/{room_id}/players and /rooms/{room_id}/answers.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class Backend
{
    public record Credentials(string username, string password);
    public record PlayerMessage(string player_name, int answer);

    sealed class Room
    {
        public WebSocket Socket;
        public SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

        public async Task Send(object message)
        {
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(message);
            await Gate.WaitAsync();
            try
            {
                await Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                Gate.Release();
            }
        }
    }

    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (builder.Configuration["urls"] == null)
        {
            builder.WebHost.UseUrls("http://localhost:3713");
        }
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var users = new ConcurrentDictionary<string, string>();
        var rooms = new ConcurrentDictionary<string, Room>();
        app.UseWebSockets();

        app.MapPost("/auth/register", (Credentials user) =>
        {
            if (string.IsNullOrEmpty(user.username) || string.IsNullOrEmpty(user.password))
            {
                return Results.BadRequest(new { error = "username and password are required" });
            }
            return users.TryAdd(user.username, user.password)
                ? Results.Ok(new { user.username })
                : Results.Conflict(new { error = "username is taken" });
        });

        app.MapPost("/auth/login", (Credentials user) =>
            user.username != null && users.TryGetValue(user.username, out var password) && password == user.password
                ? Results.Ok(new { access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)) })
                : Results.Unauthorized());

        app.MapGet("/quizzes/{id:int}", (int id) =>
        {
            string path = Path.Combine(AppContext.BaseDirectory, "quizzes", id + ".json");
            return File.Exists(path) ? Results.Text(File.ReadAllText(path), "application/json") : Results.NotFound();
        });

        app.Map("/ws/create-room", async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var room = new Room { Socket = await context.WebSockets.AcceptWebSocketAsync() };
            string code;
            do
            {
                code = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 4);
            }
            while (!rooms.TryAdd(code, room));
            Console.WriteLine($"[{code}] room created");
            await room.Send(new { action = "room_created", room_id = code });
            await PrintUntilClosed(code, room.Socket);
            rooms.TryRemove(code, out _);
            Console.WriteLine($"[{code}] host left, room closed");
        });

        app.MapPost("/rooms/{roomId}/players", async (string roomId, PlayerMessage player) =>
        {
            if (!rooms.TryGetValue(roomId, out var room))
            {
                return Results.NotFound();
            }
            await room.Send(new { action = "player_joined", player.player_name });
            return Results.Ok();
        });

        app.MapPost("/rooms/{roomId}/answers", async (string roomId, PlayerMessage player) =>
        {
            if (!rooms.TryGetValue(roomId, out var room))
            {
                return Results.NotFound();
            }
            await room.Send(new { action = "player_answer", player.player_name, player.answer });
            return Results.Ok();
        });
        return app;
    }

    static async Task PrintUntilClosed(string code, WebSocket socket)
    {
        var buffer = new byte[8192];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return;
                }
                message.Write(buffer, 0, received.Count);
                if (received.EndOfMessage)
                {
                    Console.WriteLine($"[{code}] host: {Encoding.UTF8.GetString(message.ToArray())}");
                    message.SetLength(0);
                }
            }
        }
        catch (WebSocketException)
        {
        }
    }
}
