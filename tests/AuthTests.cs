using UnityEngine;
using Xunit;

public class AuthTests : GameTest
{
    public AuthTests(Server server) : base(server)
    {
    }

    void Type(string name, string password)
    {
        Do("set name " + name);
        Do("set password " + password);
    }

    [Fact]
    public void RegisterShowsTheMenuAndATakenNameIsRefused()
    {
        Type("ведущий-1", "secret1");
        Do("click register");
        Until(() => Shown("menu"));
        Assert.False(Shown("auth"));

        scene.PageManager.ShowPage(0);
        Step();
        Do("click register");
        Until(() => Text("error") != "");
        Assert.Equal("Ошибка регистрации: HTTP/1.1 409 Conflict", Text("error"));
    }
}
