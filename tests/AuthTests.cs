/*
 * Drives the login page through text commands and the backend started by the shared fixture. It
 * checks that bad field input is refused before any request is sent. It checks that a wrong
 * password shows the server's error, while the right one stores the token and username and fades
 * to the menu. It also checks that registering the same name twice shows the conflict status.
 */
using UnityEngine;
using Xunit;

public class AuthTests : GameTest
{
    public AuthTests(Server server) : base(server)
    {
    }

    /// <summary>
    /// Fills both fields with commands, so each later click reads them as a user's typing would.
    /// </summary>
    void Type(string name, string password)
    {
        Do("set name " + name);
        Do("set password " + password);
    }

    [Fact]
    public void TheFieldsAreCheckedBeforeAnyRequest()
    {
        // A one-space password gives the empty-field message, and a five-character one gives the
        // length message; no Until is needed because no reply is awaited.
        Type("ведущий", " ");
        Do("click continue");
        Assert.Equal("введите имя и пароль!", Text("error"));
        Type("ведущий", "12345");
        Do("click register");
        Assert.Equal("пароль должен быть от 6 символов!", Text("error"));
    }

    [Fact]
    public void LoginKeepsTheTokenAndFadesToTheMenu()
    {
        // Creates the account directly over HTTP, so the login below has something to match
        // against.
        Post("/auth/register", "{\"username\":\"ведущий-2\",\"password\":\"secret1\"}");
        Type("ведущий-2", "secret2");
        Do("click continue");
        Until(() => Text("error") != "");
        Assert.Equal("*неправильный логин или пароль", Text("error"));

        Type("ведущий-2", "secret1");
        Do("click continue");
        var button = scene.Find("continue");
        // Just after the click the button shows the pressed sprite at 0.9 scale; 0.15 seconds
        // later it is back to normal.
        Assert.Equal(("pressed", 0.9f), (button.GetComponent<UnityEngine.UI.Image>().sprite.name, button.transform.localScale.x));
        Run(0.15f);
        Assert.Equal(("continue", 1f), (button.GetComponent<UnityEngine.UI.Image>().sprite.name, button.transform.localScale.x));
        Until(() => PlayerPrefs.GetString("jwt_token", null) != null);
        Assert.Equal("ведущий-2", PlayerPrefs.GetString("username", null));
        // At 2 seconds both pages still exist mid-fade; after 2.1 more seconds, page 1 is fully
        // opaque.
        Run(2f);
        Assert.True(Shown("auth") && Shown("menu"));
        Run(2.1f);
        Assert.False(Shown("auth"));
        Assert.Equal(1f, scene.PageManager.pages[1].GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void RegisterShowsTheMenuAndATakenNameIsRefused()
    {
        Type("ведущий-1", "secret1");
        Do("click register");
        Until(() => Shown("menu"));
        Assert.False(Shown("auth"));

        // The fields still hold the same name, so this second register gets a 409 from the server.
        scene.PageManager.ShowPage(0);
        Step();
        Do("click register");
        Until(() => Text("error") != "");
        Assert.Equal("Ошибка регистрации: HTTP/1.1 409 Conflict", Text("error"));
    }
}
