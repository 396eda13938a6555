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
    public void EveryCellOfTheGridTakesAPlayer()
    {
        scene.PageManager.ShowPage(2);
        Step();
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
