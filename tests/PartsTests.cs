/*
 * Exercises the page manager and small components directly. ShowPage leaves one page active,
 * SwitchPageFade crossfades over about four seconds, and fading to the shown page keeps it. The
 * door transition swaps pages partway. SetPlayerAlive, the background sprite setter and the skin
 * setter are also checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PartsTests : GameTest
{
    public PartsTests(Server server) : base(server)
    {
    }

    [Fact]
    public void PagesShowOneAtATimeFadeAndSwapBehindTheDoor()
    {
        var pages = scene.PageManager;
        pages.ShowPage(3);
        // Of the seven pages, only page 3 is active.
        Assert.Equal(new[] { false, false, false, true, false, false, false }, pages.pages.Select(p => p.activeSelf));
        pages.SwitchPageFade(6);
        Run(2f);
        // At 2 seconds both pages are near alpha 0.5, checked to one decimal.
        Assert.Equal(0.5f, pages.pages[6].GetComponent<CanvasGroup>().alpha, 1);
        Assert.Equal(0.5f, pages.pages[3].GetComponent<CanvasGroup>().alpha, 1);
        Run(2.1f);
        Assert.Equal((false, 1f, 6), (pages.pages[3].activeSelf, pages.pages[6].GetComponent<CanvasGroup>().alpha, pages.currentPageIndex));
        // Fading to the page already shown leaves it active.
        pages.SwitchPageFade(6);
        Run(4.1f);
        Assert.True(pages.pages[6].activeSelf);
        pages.SwitchDoorTransition(4, 1f);
        // The previous page is still found at 2.5 seconds and is replaced by the interim page 0.2
        // seconds later.
        Run(2.5f);
        Assert.True(Shown("final"));
        Run(0.2f);
        Assert.True(Shown("interim") && !Shown("final"));
    }

    [Fact]
    public void PartsChangeWhatTheirNamesSayAndAnIndexOutOfRangeLeavesTheSprite()
    {
        engine.AddPlayer("Аня");
        engine.SetPlayerAlive("Аня", false);
        Assert.False(engine.Players["Аня"].Alive);

        var background = engine.q_answerControllers[0];
        background.SetBackgroundSprites(2);
        // After index 2 and then 3, the sprite named "right" is shown.
        background.SetBackgroundSprites(3);
        Assert.Equal("right", background.GetComponent<SpriteRenderer>().sprite.name);

        scene.PageManager.ShowPage(2);
        Step();
        var cell = scene.Find("lobby-grid").transform.GetChild(0);
        cell.GetComponent<PlayerSkinSetter>().SetSkin(3);
        // Index 7 leaves the cat-light-3 sprite set by the call above.
        cell.GetComponent<PlayerSkinSetter>().SetSkin(7);
        Assert.Equal("cat-light-3", cell.Find("cat").GetComponent<SpriteRenderer>().sprite.name);
    }
}
