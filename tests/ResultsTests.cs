using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ResultsTests : GameTest
{
    public ResultsTests(Server server) : base(server)
    {
    }

    [Fact]
    public void TheMoneyBarMapsFromMoneyMinAndStopsAtMaxX()
    {
        var bar = scene.PageManager.pages[4].GetComponent<MoneyBarPlayerLayout>();
        bar.moneyMin = 1000;
        engine.AddPlayer("беднее");
        engine.AddPlayer("богаче");
        engine.Players["беднее"].Money = 1000;
        engine.Players["богаче"].Money = 6000;
        scene.PageManager.ShowPage(4);
        Run(1.4f);
        var icons = scene.Find("money-bar").transform.Cast<Transform>().Select(t => ((RectTransform)t).anchoredPosition.x).ToList();
        Assert.Equal(new[] { bar.minX, bar.maxX }, icons);
    }

    [Fact]
    public void ATicketShowsTheDayItIsIssued()
    {
        engine.AddPlayer("Аня");
        scene.PageManager.ShowPage(6);
        Step();
        Assert.Equal("дата: " + DateTime.Now.ToString("dd.MM.yyyy"), Text("ticket-date"));
    }
}
