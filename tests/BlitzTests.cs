/*
 * Tests the blitz round against the engine and the backend: start positions, answers posted per
 * player, money and position updates, and knock-outs by the black square. It also checks that the
 * round ends at position eighteen, after its last question, or when no one is alive. When it ends,
 * the final page ranks tickets by money. The Run durations are sums of engine delays, stepped in
 * fixed frames.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BlitzTests : GameTest
{
    public BlitzTests(Server server) : base(server)
    {
    }

    [Fact]
    public void TheBlitzMovesTheRightPlayersAndTheBlackSquareKnocksOutThoseItPasses()
    {
        Lobby("Аня", "Борис", "Вера");
        engine.Players["Аня"].Money = 3000;
        engine.Players["Борис"].Money = 5000;
        engine.StartBlitz();
        // With money 3000, 5000 and the default, the three players start at 4, 8 and 0, in join
        // order.
        Assert.Equal(new[] { 4, 8, 0 }, engine.Players.Values.Select(p => p.BlitzPosition));
        Run(1.7f + 0.6f);
        Assert.Equal("Самая длинная река России?", Text("b-question-text"));

        Answer("Аня", 2);
        Answer("Борис", 0);
        Answer("Вера", 1);
        // Only the first player's money (3000 to 3550) and position (4 to 7) change after the
        // three answers.
        Until(() => engine.Players["Аня"].Money == 3550);
        Assert.Equal(new[] { 7, 8, 0 }, engine.Players.Values.Select(p => p.BlitzPosition));
        Run(0.5f);
        // Half a second later the player left at 0 is out, and the square sits at x -2715 as the
        // next question shows.
        Assert.Equal(new[] { true, true, false }, engine.Players.Values.Select(p => p.Alive));
        Assert.Equal(-2715f, scene.Find("black-square").GetComponent<RectTransform>().anchoredPosition.x);
        Assert.Equal("Сколько лап у паука?", Text("b-question-text"));
    }

    [Fact]
    public void TheBlitzEndsWhenAPlayerReachesEighteen()
    {
        Lobby("Аня");
        engine.StartBlitz();
        // Setting the position straight to 18 makes the next question call end the blitz at once,
        // with no frames stepped.
        engine.Players["Аня"].BlitzPosition = 18;
        engine.ShowBlitzQuestion();
        Assert.False(engine.isBlitz);
    }

    [Fact]
    public void TheBlitzEndsAfterItsLastQuestion()
    {
        // Set before Lobby, so this one-question limit holds; ten seconds of frames without
        // answers are enough for the round to end.
        engine.blitzQuestionsCount = 1;
        Lobby("Аня");
        engine.Players["Аня"].Money = 6000;
        engine.StartBlitz();
        Run(9f + 1f);
        Assert.False(engine.isBlitz);
    }

    [Fact]
    public void WhenAllAreOutTheFinalPageRanksTheTicketsByMoney()
    {
        Lobby("Аня", "Борис");
        engine.Players["Аня"].Money = 1000;
        engine.Players["Борис"].Money = 4000;
        // With both players out before the start, StartBlitz ends the round at once, and the final
        // page appears within 5.7 seconds.
        engine.SetPlayerAlive("Аня", false);
        engine.SetPlayerAlive("Борис", false);
        engine.StartBlitz();
        Assert.False(engine.isBlitz);
        Run(4f + 1.7f);
        Assert.True(Shown("final"));
        var tickets = scene.Find("tickets").transform.Cast<Transform>().ToList();
        // The ticket with 4000 comes first as № 1 and the one with 1000 second as № 2; each
        // ticket's three texts are joined with "|".
        Assert.Equal(new[] { "Борис|4000|№ 1 дипломат земли", "Аня|1000|№ 2 дипломат земли" },
            tickets.Select(t => string.Join("|", new[] { "ticket-name", "ticket-points", "ticket-diplomat" }.Select(n => t.Find(n).GetComponent<TMPro.TMP_Text>().text))));
        Assert.Equal("ticket-icon-" + engine.Players["Аня"].SpriteIndex, tickets[1].Find("ticket-icon").GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void ATicketShowsTheDayItIsIssued()
    {
        engine.AddPlayer("Аня");
        scene.PageManager.ShowPage(6);
        Step();
        // Page 6 shows the ticket date as today's local date in dd.MM.yyyy.
        Assert.Equal("дата: " + DateTime.Now.ToString("dd.MM.yyyy"), Text("ticket-date"));
    }
}
