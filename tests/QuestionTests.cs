/*
 * Tests play a two-player game through the GameTest helpers, then read the engine's fields and the
 * scene's objects to check the question page, money awards, the money bar and the page sequence up
 * to the blitz.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class QuestionTests : GameTest
{
    public QuestionTests(Server server) : base(server)
    {
    }

    /// <summary>
    /// Sprite names come back in answer-controller order, so index 0 is the first answer.
    /// </summary>
    string[] Sprites() => engine.q_answerControllers.Select(c => c.GetComponent<SpriteRenderer>().sprite.name).ToArray();
    /// <summary>
    /// Icon names follow gridParent's child order; Unity appends "(Clone)" to instantiated objects.
    /// </summary>
    string[] Icons() => engine.gridParent.Cast<Transform>().Select(t => t.gameObject.name).ToArray();

    [Fact]
    public void AQuestionPaysTheRightPlayersAndOnlyAFirstAnswerCounts()
    {
        Lobby("Аня", "Борис");
        Do("click start");
        Run(1.7f);
        Assert.Equal("Столица Франции?", Text("question-text"));
        Assert.Equal(new[] { "Париж", "Лион", "Марсель", "Ницца" }, engine.answerTexts.Select(t => t.text));
        Assert.Equal(new[] { "neutral", "neutral", "neutral", "neutral" }, Sprites());
        Assert.Equal(new[] { "icon-dark(Clone)", "icon-dark(Clone)" }, Icons());
        Assert.Equal("29", Text("timer-text"));

        Answer("Аня", 0);
        Until(() => Text("answers-count") == "1");
        Step();
        Assert.Equal(new[] { "icon-light(Clone)", "icon-dark(Clone)" }, Icons());
        // Аня answers again with index 1, yet the sprites below mark index 0 right and she gets
        // 3000, so only her first answer counts.
        Answer("Аня", 1);
        Answer("Борис", 1);
        Until(() => engine.Players["Аня"].Money == 3000);
        Step();
        Assert.Equal(new[] { "right", "wrong", "wrong", "wrong" }, Sprites());
        Assert.Equal(new[] { "icon-green(Clone)", "icon-red(Clone)" }, Icons());
        Assert.Equal((0, 1f), (engine.Players["Борис"].Money, engine.answersSlider.value));
        // The question page stays up for the summed 4 seconds and is replaced by interim 0.2
        // seconds later.
        Run(2.5f + 1.5f);
        Assert.True(Shown("question"));
        Run(0.2f);
        Assert.True(Shown("interim"));
    }

    [Fact]
    public void TheMoneyBarLeadsToTheNextQuestionAndAfterTheLastToTheBlitz()
    {
        Lobby("Аня", "Борис");
        Do("click start");
        Answer("Аня", 0);
        Answer("Борис", 1);
        Until(() => engine.Players["Аня"].Money == 3000);
        Run(2.5f + 1.7f + 1.2f);
        var icons = scene.Find("money-bar").transform.Cast<RectTransform>().Select(t => t.anchoredPosition.ToString());
        // Positions are compared as Vector2 strings with two decimals.
        Assert.Equal(new[] { "(1854.55, 0.00)", "(0.00, -600.00)" }, icons);
        Run(1.7f);
        Assert.Equal("Сколько дней в неделе?", Text("question-text"));
        // With no answers, the 30-second timer runs out on the second question before the blitz
        // starts.
        Run(30f + 2.5f + 1.7f + 1.7f);
        Assert.True(engine.isBlitz && Shown("blitz"));
    }

    [Fact]
    public void TheMoneyBarMapsFromMoneyMinAndStopsAtMaxX()
    {
        // With moneyMin set to 1000, 1000 maps to minX, and 6000 is expected to sit exactly at
        // maxX.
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

}
