/*
 * Builds the whole UI hierarchy in code: inactive prefab templates for the player icons, an empty
 * grid cell and a ticket; a GameEngine holding the backend addresses; and a PageManager with a
 * door animator and seven inactive pages whose widgets are wired into the page scripts and the
 * engine. Each top-level object is recorded in roots, which Find walks with Tree to resolve the
 * names the console commands use. Any Awake or OnEnable of the scripts on the active GameEngine
 * and PageManager roots runs inside AddComponent, before the fields set after it; scripts on the
 * pages get them only when a page is later activated, and Start waits for the first frame.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the scene that Unity would load from its scene file (shared/SCENE.md): the objects, their
/// inspector values and the button wiring. Sprites are blank placeholders named for what they show.
/// </summary>
public class Scene
{
    public GameEngine Engine;
    public PageManager PageManager;
    /// <summary>
    /// Top-level objects in creation order; Find searches them in this order, so where names repeat
    /// the earliest active match wins.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();

    public static Scene Build(string backendUrl = "http://localhost:3713")
    {
        var scene = new Scene();
        // The template root stays inactive, so its templates get no script messages and Find never
        // returns them; their own activeSelf is true, so clones placed under an active parent come
        // alive.
        var prefabs = scene.Root("prefabs", false);
        var iconDark = Icon("icon-dark", prefabs);
        var iconLight = Icon("icon-light", prefabs);
        var iconGreen = Icon("icon-green", prefabs);
        var iconRed = Icon("icon-red", prefabs);
        var emptyCell = Make("empty", prefabs.transform);
        emptyCell.AddComponent<Image>().sprite = Blank("empty-cell");
        var ticket = Ticket(prefabs);

        var engine = scene.Engine = scene.Root("GameEngine", true).AddComponent<GameEngine>();
        engine.backendAPIUrl = backendUrl + "/quizzes/";
        engine.backendWsUrl = backendUrl.Replace("http", "ws") + "/ws/create-room";
        engine.playerIconDarkPrefab = iconDark;
        engine.playerIconLightPrefab = iconLight;
        engine.playerIconGreenPrefab = iconGreen;
        engine.playerIconRedPrefab = iconRed;
        var pageManager = scene.PageManager = scene.Root("PageManager", true).AddComponent<PageManager>();
        pageManager.doorAnimator = scene.Root("door", true).AddComponent<Animator>();
        string[] names = { "auth", "menu", "lobby", "question", "interim", "blitz", "final" };
        // The indexes used below, 0 for auth through 6 for final, follow this order; every page
        // root starts inactive.
        pageManager.pages = names.Select(n => scene.Root(n, false)).ToArray();
        foreach (var page in pageManager.pages)
        {
            // Screen reads each page's CanvasGroup alpha without a null check, so a page added
            // here needs one too.
            page.AddComponent<CanvasGroup>();
        }

        var auth = pageManager.pages[0].AddComponent<AuthPage>();
        var authPage = auth.transform;
        auth.baseUrl = backendUrl;
        auth.pageManager = pageManager;
        auth.nameInputField = Add<TMP_InputField>("name", authPage);
        auth.passwordInputField = Add<TMP_InputField>("password", authPage);
        auth.errorLabel = Add<TMP_Text>("error", authPage);
        auth.continueButton = Add<Button>("continue", authPage);
        auth.continueButton.gameObject.AddComponent<Image>().sprite = Blank("continue");
        auth.continueButton.gameObject.AddComponent<EnterAuthButton>().pressedSprite = Blank("pressed");
        auth.registerButton = Add<Button>("register", authPage);

        var menu = pageManager.pages[1].AddComponent<MenuPage>();
        menu.pageManager = pageManager;
        menu.gameEngine = engine;
        menu.continueButton = Add<Button>("play", menu.transform);
        var hover = Add<TMP_Text>("title", menu.transform).gameObject.AddComponent<TextHoverEffect>();
        hover.GetComponent<TMP_Text>().text = "Играть";
        hover.GetComponent<TMP_Text>().fontSize = hover.normalFontSize;
        hover.icon = Make("title-icon", menu.transform).GetComponent<RectTransform>();
        hover.normalColor = new Color(1f, 1f, 1f);
        hover.hoverColor = new Color(1f, 0.8f, 0f);
        var slider = Add<Slider>("slider", menu.transform).gameObject.AddComponent<QuestionSlider>();
        slider.slider = slider.GetComponent<Slider>();
        slider.valueText = Add<TMP_Text>("slider-value", menu.transform);
        slider.maxText = Add<TMP_Text>("slider-max", menu.transform);

        var lobby = pageManager.pages[2].transform;
        engine.roomCodeLabels.Add(Add<TMP_Text>("room-code", lobby));
        engine.playerCountLabels.Add(Add<TMP_Text>("player-count", lobby));
        var grid = Make("lobby-grid", lobby).AddComponent<GridPlayerLayout>();
        grid.playerPrefab = iconLight;
        grid.emptyPrefab = emptyCell;
        // Cells are parented to the grid object itself, so Screen lists them indented under
        // lobby-grid.
        grid.gridParent = grid.transform;
        // The start button calls ShowQuestion directly, so "click start" runs it synchronously
        // from the console.
        Add<Button>("start", lobby).onClick.AddListener(engine.ShowQuestion);

        var question = pageManager.pages[3].transform;
        engine.questionText = Add<TMP_Text>("question-text", question);
        // The question page's controllers fill q_answerControllers; the blitz page's fill
        // answerControllers.
        engine.answerTexts = Answers("answer", question, out engine.q_answerControllers);
        engine.timerSlider = Add<Slider>("timer", question);
        engine.timerText = Add<TMP_Text>("timer-text", question);
        engine.answersSlider = Add<Slider>("answers", question);
        engine.answersCountText = Add<TMP_Text>("answers-count", question);
        engine.gridParent = Make("question-grid", question).transform;

        var money = pageManager.pages[4].AddComponent<MoneyBarPlayerLayout>();
        money.playerPrefab = iconLight;
        money.barParent = Make("money-bar", money.transform).transform;
        money.moveSpeed = 3000f;

        var blitz = pageManager.pages[5].AddComponent<BlitzBarPlayerLayout>();
        blitz.gameEngine = engine;
        blitz.playerPrefab = iconLight;
        blitz.barParent = Make("blitz-bar", blitz.transform).transform;
        blitz.blackSquareRect = Make("black-square", blitz.transform).GetComponent<RectTransform>();
        blitz.moveSpeed = 3000f;
        engine.b_questionText = Add<TMP_Text>("b-question-text", blitz.transform);
        engine.b_answerTexts = Answers("b-answer", blitz.transform, out engine.answerControllers);
        engine.b_timerSlider = Add<Slider>("b-timer", blitz.transform);
        engine.b_timerText = Add<TMP_Text>("b-timer-text", blitz.transform);

        var tickets = pageManager.pages[6].AddComponent<GridTicketLayout>();
        tickets.playerCardPrefab = ticket;
        tickets.cardContainer = Make("tickets", tickets.transform).transform;
        return scene;
    }

    /// <summary>The named object among those active in the scene, or null.</summary>
    public GameObject Find(string name)
    {
        // SelectMany walks each root's tree depth first, so when several clones share a child name
        // such as player-name, the one met first in that walk is returned.
        return roots.SelectMany(Tree).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    /// <summary>
    /// Pre-order and lazy: an object comes before its children, each branch in sibling order;
    /// enumerating a Transform walks a copy of its child list.
    /// </summary>
    public static IEnumerable<GameObject> Tree(GameObject root)
    {
        yield return root;
        foreach (Transform child in root.transform)
        {
            foreach (var gameObject in Tree(child.gameObject))
            {
                yield return gameObject;
            }
        }
    }

    GameObject Root(string name, bool active)
    {
        var root = new GameObject(name);
        // A new object is already active, so SetActive(true) sends nothing; SetActive(false) only
        // hides it, since it has no scripts yet.
        root.SetActive(active);
        roots.Add(root);
        return root;
    }

    static GameObject Make(string name, Transform parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        return gameObject;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        // The new component is woken at once only if every ancestor is active; under a page or the
        // template root it waits for activation.
        return Make(name, parent).AddComponent<T>();
    }

    static Sprite Blank(string name)
    {
        return new Sprite { name = name };
    }

    static Sprite[] Blanks(string prefix)
    {
        // Seven sprites numbered from 0, e.g. Blanks("cat-dark-") gives cat-dark-0 through
        // cat-dark-6.
        return Enumerable.Range(0, 7).Select(i => Blank(prefix + i)).ToArray();
    }

    /// <summary>Four answers, each a text on a background that its controller colours.</summary>
    static TMP_Text[] Answers(string prefix, Transform page, out AnswerBackgroundController[] controllers)
    {
        // Names run prefix-0 to prefix-3, e.g. answer-0 to answer-3 on the question page and
        // b-answer-0 to b-answer-3 on the blitz page.
        var texts = Enumerable.Range(0, 4).Select(i => Add<TMP_Text>(prefix + "-" + i, page)).ToArray();
        controllers = texts.Select(t => t.gameObject.AddComponent<AnswerBackgroundController>()).ToArray();
        foreach (var controller in controllers)
        {
            controller.gameObject.AddComponent<SpriteRenderer>();
            // Each controller gets its own three sprites, in the order neutral, wrong, right, with
            // a SpriteRenderer beside its text.
            controller.backgroundSprites = new[] { Blank("neutral"), Blank("wrong"), Blank("right") };
        }
        return texts;
    }

    static GameObject Icon(string name, GameObject prefabs)
    {
        var icon = Make(name, prefabs.transform);
        // "icon-dark" gives the prefix "cat-dark-", so each template's seven skins are named after
        // its colour.
        icon.AddComponent<PlayerSkinSetter>().skins = Blanks(name.Replace("icon", "cat") + "-");
        Make("cat", icon.transform).AddComponent<SpriteRenderer>();
        Add<TMP_Text>("player-name", icon.transform);
        return icon;
    }

    static GameObject Ticket(GameObject prefabs)
    {
        var view = Make("ticket", prefabs.transform).AddComponent<TicketView>();
        view.leftPanel = Add<SpriteRenderer>("left-panel", view.transform);
        view.rightPanel = Add<SpriteRenderer>("right-panel", view.transform);
        view.iconImage = Add<SpriteRenderer>("ticket-icon", view.transform);
        view.nameText = Add<TMP_Text>("ticket-name", view.transform);
        view.pointsText = Add<TMP_Text>("ticket-points", view.transform);
        view.dateText = Add<TMP_Text>("ticket-date", view.transform);
        view.diplomatNumberText = Add<TMP_Text>("ticket-diplomat", view.transform);
        var icons = Blanks("ticket-icon-");
        // Seven styles, one per icon: red rises and blue falls with i at half alpha, e.g. i = 0
        // gives (0, 0.5, 1, 0.5), i = 3 gives (0.5, 0.5, 0.5, 0.5) and i = 6 gives (1, 0.5, 0,
        // 0.5).
        view.styles = icons.Select((icon, i) => new TicketView.TicketStyle
        {
            icon = icon,
            backgroundColor = new Color(i / 6f, 0.5f, 1f - i / 6f, 0.5f)
        }).ToArray();
        return view.gameObject;
    }
}
