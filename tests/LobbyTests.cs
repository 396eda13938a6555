/*
 * Covers the menu and the lobby. It tests the title's hover effect, the slider labels, and play
 * opening the lobby after a transition. It tests room creation and code labels, and that no room
 * is made for an unknown quiz. It also checks players joining with skins in turn and filling the
 * grid's cells.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class LobbyTests : GameTest
{
    public LobbyTests(Server server) : base(server)
    {
    }

    [Fact]
    public void TheMenuHoversItsTextShowsTheSliderAndPlayOpensTheLobby()
    {
        scene.PageManager.ShowPage(1);
        Run(0.1f);
        var title = scene.Find("title").GetComponent<TMP_Text>();
        var icon = scene.Find("title-icon").transform;
        Do("hover title");
        // Hover sets font size 160, green 0.8 and icon x -100; leave restores 100, 1 and 0.
        Assert.Equal((160f, 0.8f, -100f), (title.fontSize, title.color.g, icon.localPosition.x));
        Do("leave title");
        Assert.Equal((100f, 1f, 0f), (title.fontSize, title.color.g, icon.localPosition.x));

        scene.Find("slider").GetComponent<QuestionSlider>().SetSliderRange(1f, 10f);
        // With the range 1 to 10, the value 6.7 displays as "7" and the maximum as "10".
        Do("set slider 6.7");
        Assert.Equal(("7", "10"), (Text("slider-value"), Text("slider-max")));

        Do("click play");
        // At 1.5 seconds the menu is still there; by 1.7 seconds the lobby has replaced it.
        Run(1.5f);
        Assert.True(Shown("menu"));
        Run(0.2f);
        Assert.True(Shown("lobby") && !Shown("menu"));
    }

    [Fact]
    public void CreateRoomShowsTheCodeOnEveryLabel()
    {
        Lobby();
        Assert.Equal(engine.RoomId, Text("room-code"));
        Assert.Matches("^[A-Z0-9]{4}$", engine.RoomId);
        // A label registered after the room exists gets the code at once; registering it again for
        // the count overwrites it with "0", since no one joined.
        var late = scene.Find("start").AddComponent<TMP_Text>();
        engine.RegisterRoomCodeLabel(late);
        Assert.Equal(engine.RoomId, late.text);
        engine.RegisterPlayerCountLabel(late);
        Assert.Equal("0", late.text);
    }

    [Fact]
    public void WithoutTheQuizNoRoomIsCreated()
    {
        // For quiz 99 the test steps frames for a fixed half second of wall time instead of using
        // Until, since success here means nothing arrives.
        engine.QuizID = 99;
        engine.CreateRoom();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 500)
        {
            Step();
            System.Threading.Thread.Sleep(5);
        }
        Assert.Null(engine.RoomId);
    }

    [Fact]
    public void JoinedPlayersGetSkinsInTurnAndACellEachAndARepeatedNameIsIgnored()
    {
        Lobby("Аня", "Борис");
        // The repeated name is dropped, so the count reaches 3, not 4.
        Post($"/rooms/{engine.RoomId}/players", "{\"player_name\":\"Аня\"}");
        Post($"/rooms/{engine.RoomId}/players", "{\"player_name\":\"Вера\"}");
        Until(() => engine.Players.Count == 3);
        Step();
        Assert.Equal("3", Text("player-count"));
        int first = engine.Players["Аня"].SpriteIndex;
        // Skins follow join order modulo 7; for example, 5 gives 5, 6, 0.
        Assert.Equal(new[] { first, (first + 1) % 7, (first + 2) % 7 }, engine.Players.Values.Select(p => p.SpriteIndex));
        var cells = scene.Find("lobby-grid").transform.Cast<Transform>().ToList();
        // The grid always has 30 cells, and the third player fills cell 2 with its cat-light
        // sprite and name.
        Assert.Equal(30, cells.Count);
        Assert.Equal("cat-light-" + engine.Players["Вера"].SpriteIndex, cells[2].Find("cat").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("Вера", cells[2].GetComponentInChildren<TMP_Text>().text);
    }

    [Fact]
    public void EveryCellOfTheGridTakesAPlayer()
    {
        scene.PageManager.ShowPage(2);
        Step();
        // Eleven players are added to the engine directly, without the server; one frame later
        // their names appear in order and 19 cells remain empty.
        for (int i = 1; i <= 11; i++)
        {
            engine.AddPlayer("игрок " + i);
        }
        Step();
        var names = Scene.Tree(scene.Find("lobby-grid")).Select(g => g.GetComponent<TMP_Text>()?.text).Where(t => t != null).ToList();
        Assert.Equal(Enumerable.Range(1, 11).Select(i => "игрок " + i), names);
        Assert.Equal(19, scene.Find("lobby-grid").transform.Cast<Transform>().Count(c => c.gameObject.name == "empty(Clone)"));
    }
}
