using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The server's stand-in, started once for the run on a free loopback port.</summary>
public sealed class Server : IDisposable
{
    public readonly string Url;
    readonly WebApplication app;

    public Server()
    {
        app = Backend.Create(new[] { "--urls", "http://127.0.0.1:0" });
        app.Start();
        Url = app.Urls.First();
    }

    public void Dispose() => app.StopAsync().Wait();
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<Server>
{
}

/// <summary>
/// Each test builds the start's scene anew against the server's stand-in and steps its frames with a set
/// deltaTime; only the network is waited for in real time.
/// </summary>
[Collection("game")]
public abstract class GameTest
{
    static readonly HttpClient http = new HttpClient();
    protected readonly Scene scene;
    protected readonly GameEngine engine;
    protected readonly string url;

    protected GameTest(Server server)
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        url = server.Url;
        scene = Scene.Build(url);
        engine = scene.Engine;
        Step();
        Step();
    }

    protected static void Step(float deltaTime = 0.02f) => EngineLoop.Step(deltaTime);

    protected static void Run(float seconds, float deltaTime = 0.05f)
    {
        for (int frames = (int)Math.Ceiling(seconds / deltaTime); frames > 0; frames--)
        {
            Step(deltaTime);
        }
    }

    /// <summary>Steps frames until the network has brought what the test waits for.</summary>
    protected static void Until(Func<bool> done, float deltaTime = 0.02f)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            Step(deltaTime);
            Thread.Sleep(1);
        }
    }

    protected void Do(string command) => Program.Run(scene, command);
    protected string Text(string name) => scene.Find(name).GetComponent<TMP_Text>().text;
    protected bool Shown(string page) => scene.Find(page) != null;

    protected string Post(string path, string json)
    {
        var response = http.PostAsync(url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        return ((int)response.StatusCode).ToString();
    }

    /// <summary>The menu's play button, then the players joined through the server, as in the README.</summary>
    protected void Lobby(params string[] players)
    {
        scene.PageManager.ShowPage(1);
        Step();
        Do("click play");
        Until(() => engine.RoomId != null);
        Run(1.6f);
        foreach (var player in players)
        {
            Post($"/rooms/{engine.RoomId}/players", $"{{\"player_name\":\"{player}\"}}");
        }
        Until(() => engine.Players.Count == players.Length);
    }

    protected void Answer(string player, int answer)
    {
        Post($"/rooms/{engine.RoomId}/answers", $"{{\"player_name\":\"{player}\",\"answer\":{answer}}}");
    }
}
