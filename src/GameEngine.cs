/*
 * Runs the host side of a multiplayer quiz. It downloads a quiz over HTTP with a stored JWT, then
 * opens a WebSocket through which the backend reports the room id, joining players and their
 * answers, and through which questions, balances and final results are sent back. The first
 * questionsNumber entries of the quiz's questions array are timed regular questions that award
 * money. The entries after them form a blitz round that moves players along a position scale. Each
 * question runs on a coroutine timer that ends early once every player has answered, then scores
 * and switches pages through PageManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;
using NativeWebSocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GameEngine : MonoBehaviour
{
    // ------- СКИНЫ ИГРОКОВ -------
    public int skinCount = 7; // Сколько разных спрайтов используется

    /// <summary>
    /// Other scripts register labels here. Every registered label is rewritten when a room_created
    /// message arrives.
    /// </summary>
    public List<TMP_Text> roomCodeLabels = new List<TMP_Text>();
    public List<TMP_Text> playerCountLabels = new List<TMP_Text>();

    // ------- БАЛАНС -------
    public int interimResultsPageIndex = 4;
    /// <summary>
    /// A player who answers every regular question correctly earns exactly this much. It is also
    /// the scale that turns money into a blitz start position.
    /// </summary>
    public int totalMoney = 6000;
    /// <summary>
    /// This is the number of regular questions. It is also the offset in the questions array where
    /// blitz questions begin, so the quiz needs at least questionsNumber + blitzQuestionsCount
    /// questions.
    /// </summary>
    public int questionsNumber = 2;

    // ------- КВИЗЫ -------
    public bool isBlitz = false;
    public int QuizID = 1;
    /// <summary>
    /// Filled by FetchQuizDataAsync. Because the target type is object, Newtonsoft leaves nested
    /// values as JToken, which is why "questions" is later cast to JArray and its items to JObject.
    /// </summary>
    private Dictionary<string, object> currentQuiz;
    public string backendAPIUrl = "http://localhost:3713/quizzes/";

    //-------БЭКЕНД-------
    [Header("Адрес WebSocket бекэнда")]
    public string backendWsUrl = "ws://localhost:3713/ws/create-room";

    /// <summary>
    /// JsonUtility needs this Serializable class with public fields named like the JSON keys. Keys
    /// missing from a message leave the field at null or 0.
    /// </summary>
    [System.Serializable]
    private class WsMessage
    {
        public string action; // player_joined | player_answer
        public string player_name; // для player_joined
        public int answer;         // для player_answer
        public string room_id;     // для room_created
    }

    /// <summary>
    /// Created in CreateRoom. Every method that sends a message assumes CreateRoom has already run.
    /// </summary>
    private NativeWebSocket.WebSocket websocket;

    // ------- ИНСТАНС-------
    public static GameEngine Instance { get; private set; }
    public string RoomId { get; private set; }
    /// <summary>
    /// Keyed by the player name the server sends, so the name is the player's identity, and a
    /// second join with the same name adds nothing.
    /// </summary>
    public Dictionary<string, PlayerData> Players { get; private set; } = new Dictionary<string, PlayerData>();
    public delegate void OnPlayersChangedDelegate();
    /// <summary>
    /// Raised whenever a player is added or their money or Alive flag changes.
    /// </summary>
    public event OnPlayersChangedDelegate OnPlayersChanged;

    // ------- КАРТОЧКА ИГРОКА-------
    public class PlayerData
    {
        public string Name;
        public int Money;
        public bool Alive;
        public int SpriteIndex;
        /// <summary>
        /// Starts on a 0..9 scale when the blitz begins and grows by 3 per correct blitz answer.
        /// The game ends once any player reaches 18.
        /// </summary>
        public int BlitzPosition;
        /// <summary>
        /// Counts correct answers across both rounds.
        /// </summary>
        public int answerCount = 0;
        /// <summary>
        /// Shared by all players. It grows by one per scored question, regular or blitz, and is
        /// reported in game_ended as the total possible.
        /// </summary>
        public static int answerCountMax = 0;
        /// <summary>
        /// Counts every PlayerData ever built. Nothing in this class resets it.
        /// </summary>
        public static int spriteCount = 0;

        public PlayerData(string name)
        {
            Name = name;
            Money = 0;
            Alive = true;
            // Requires GameEngine.Instance to be set. Skins cycle in join order: with skinCount 7,
            // the eighth player (spriteCount 7) gets index 0 again.
            SpriteIndex = spriteCount % GameEngine.Instance.skinCount;
            BlitzPosition = 0;
            answerCount = 0;
            spriteCount++;
        }
    }

    // ------- СТРАНИЦА ВОПРОСА -------
    public int questionPageIndex = 3;
    public Slider timerSlider;
    public Slider answersSlider;
    public TMPro.TMP_Text timerText;
    public TMPro.TMP_Text questionText;
    public TMPro.TMP_Text[] answerTexts;
    public TMPro.TMP_Text answersCountText;
    /// <summary>
    /// Holds only the first answer index per player for the current regular question. It is cleared
    /// in ShowQuestion.
    /// </summary>
    Dictionary<string, int> playerAnswers = new Dictionary<string, int>();
    public float questionTime = 30f;
    int currentQuestionIndex = 0;
    int answeredUserCount = 0;
    /// <summary>
    /// Counts down from questionTime inside QuestionTimer. Clearing timerRunning ends that loop
    /// early.
    /// </summary>
    float timeLeft = 0f;
    bool timerRunning = false;

    // ------- СТРАНИЦА БЛИЦА-------
    public int blitzQuestionsCount = 6;
    public int blitzPageIndex = 5;
    public TMP_Text b_timerText;
    public TMP_Text b_questionText;
    public TMP_Text[] b_answerTexts;
    /// <summary>
    /// Holds each player's first answer for the current blitz question. It is cleared in
    /// ShowBlitzQuestion.
    /// </summary>
    Dictionary<string, int> blitzPlayerAnswers = new Dictionary<string, int>();
    float blitzTimeLeft = 0f;
    bool blitzTimerRunning = false;
    int currentBlitzIndex = 0;
    public Slider b_timerSlider;
    public float b_questionTime = 9f;

    // ------- ФИНАЛ -------
    public int finalResultsPageIndex = 6;



    [Header("Префабы иконок игроков")]
    public GameObject playerIconDarkPrefab;
    public GameObject playerIconLightPrefab;
    public GameObject playerIconGreenPrefab;
    public GameObject playerIconRedPrefab;

    public Transform gridParent; // Вешаем на грид-панель

    /// <summary>
    /// Maps each player name to that player's current icon in the question grid.
    /// SetPlayerIconStatus swaps entries here when it replaces an icon.
    /// </summary>
    private Dictionary<string, GameObject> playerIcons = new Dictionary<string, GameObject>();

    /// <summary>
    /// Blitz-page answer backgrounds; q_answerControllers below serve the question page. Index 0 is
    /// the neutral sprite.
    /// </summary>
    public AnswerBackgroundController[] answerControllers;
    public AnswerBackgroundController[] q_answerControllers;

    /// <summary>
    /// Keeps the first instance across scene loads and destroys any later copy, so Instance always
    /// points to one engine.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The quiz must load first. Without it no socket is opened and no room is made. The room id
    /// comes later, in a room_created message.
    /// </summary>
    public async void CreateRoom()
    {

        await FetchQuizDataAsync(QuizID);

        if (currentQuiz != null)
        {
            Debug.Log($"Quiz loaded: {currentQuiz["title"]}, вопросов: {((JArray)currentQuiz["questions"]).Count}");

            // An existing socket is closed before a new one replaces it, so handlers from an old
            // connection do not keep firing.
            if (websocket != null)
            {
                websocket.Close();
            }
            websocket = new NativeWebSocket.WebSocket(backendWsUrl);
            websocket.OnOpen += () => 
            { 
                Debug.Log("WS открыт, создание комнаты...");
            };
            // Every server message, including room_created, is handled in OnWebSocketMessage.
            websocket.OnMessage += OnWebSocketMessage;
            websocket.OnError += err => Debug.LogError("WS Error: " + err);
            websocket.OnClose += code =>
            {
                Debug.Log("WS закрыт, code: " + code);
            };
            await websocket.Connect();
        }
        else
        {
            Debug.LogError("Quiz data not loaded, комната не создана.");
        }

        
    }

    /// <summary>
    /// The result is not returned. It is written to currentQuiz, and on failure currentQuiz keeps
    /// its previous value.
    /// </summary>
    async Task FetchQuizDataAsync(int quizId)
    {
        string url = backendAPIUrl + quizId;
        // With no stored token the header carries only "Bearer ".
        string jwt = PlayerPrefs.GetString("jwt_token", null);
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("Authorization", "Bearer " + jwt);
            var asyncOp = request.SendWebRequest();

            // Yields until the request finishes, so the main thread keeps running frames while the
            // download is pending.
            while (!asyncOp.isDone)
                await Task.Yield();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Ошибка загрузки квиза: " + request.error);
                return;
            }

            string jsonText = request.downloadHandler.text;
            currentQuiz = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText);

            //Dispose handlers (необходимо для освобождения памяти)
            if (request.downloadHandler != null) request.downloadHandler.Dispose();
            if (request.uploadHandler != null) request.uploadHandler.Dispose();
        }
    }

    void Update()
    {
        if (websocket != null)
        {
            // NativeWebSocket queues incoming messages. Calling this each frame runs OnMessage on
            // the main thread, which the Unity UI calls in the handlers require.
            websocket.DispatchMessageQueue();
        }
    }

    void OnWebSocketMessage(byte[] bytes)
    {
        var message = System.Text.Encoding.UTF8.GetString(bytes);


        Debug.Log("WS message: " + message);
        // Any action not matched below is logged and ignored.
        WsMessage wsMsg = JsonUtility.FromJson<WsMessage>(message);

        // Обработка сообщений
        if (wsMsg.action == "room_created")
        {
            RoomId = wsMsg.room_id;
            UpdateAllRoomCodeLabels();
        }
        else if (wsMsg.action == "player_joined")
        {
            Debug.Log(wsMsg.player_name);
            AddPlayer(wsMsg.player_name);
        }
        else if (wsMsg.action == "player_answer")
        {
            Debug.Log(wsMsg.player_name);
            Debug.Log(wsMsg.answer);
            // The same player_answer action serves both rounds. isBlitz decides which answer table
            // receives it.
            if (!isBlitz)
            {
                PlayerAnswerReceived(wsMsg.player_name, wsMsg.answer);
            }
            else
            {
                BlitzPlayerAnswerReceived(wsMsg.player_name, wsMsg.answer);
            }
            
        }
    }
    /// <summary>
    /// Safe to call more than once for one label. A label registered after the room exists is
    /// filled at once.
    /// </summary>
    public void RegisterRoomCodeLabel(TMP_Text label)
    {
        if (!roomCodeLabels.Contains(label))
        {
            roomCodeLabels.Add(label);
        }
        // Если roomId уже есть, сразу выставить
        if (!string.IsNullOrEmpty(RoomId))
        {
            label.text = RoomId;
        }
    }
    /// <summary>
    /// Always writes the current count, which is 0 before anyone joins.
    /// </summary>
    public void RegisterPlayerCountLabel(TMP_Text label)
    {
        if (!playerCountLabels.Contains(label))
        {
            playerCountLabels.Add(label);
        }
        // Новый лейбл нужно тоже обновить (например, для игроков после создания комнаты)
        label.text = Players.Count.ToString();
    }
    private void UpdateAllRoomCodeLabels()
    {
        // Перебираем все лейблы
        foreach (TMP_Text label in roomCodeLabels)
        {
            label.text = RoomId;
        }
    }
    private void UpdateAllPlayerCountLabels()
    {
        string count = Players.Count.ToString();
        foreach (TMP_Text label in playerCountLabels)
        {
            label.text = count;
        }
    }



    /// <summary>
    /// Only a new name raises OnPlayersChanged and refreshes the count labels.
    /// </summary>
    public void AddPlayer(string name)
    {
        if (!Players.ContainsKey(name))
        {
            Players[name] = new PlayerData(name);
            OnPlayersChanged?.Invoke();
            UpdateAllPlayerCountLabels();
        }
    }

    /// <summary>
    /// Sets an absolute balance, not a delta. Every change is pushed to the server as
    /// change_balance. Unknown names are ignored and nothing is sent.
    /// </summary>
    public void SetPlayerMoney(string name, int money)
    {
        if (Players.ContainsKey(name))
        {
            Players[name].Money = money;
            OnPlayersChanged?.Invoke();
            Debug.Log("New balance");
            JObject message = new JObject
            {
                ["action"] = "change_balance",
                ["player"] = name,
                ["balance"] = money
            };
            websocket.SendText(message.ToString());
        }
    }

    public void SetPlayerAlive(string name, bool alive)
    {
        if (Players.ContainsKey(name))
        {
            Players[name].Alive = alive;
            OnPlayersChanged?.Invoke();
        }
    }

    void OnDestroy()
    {
        if (websocket != null)
        {
            websocket.Close();
        }
    }

    /// <summary>
    /// Each call shows the next regular question. Once all questionsNumber questions are used, it
    /// starts the blitz instead. With no players it does nothing.
    /// </summary>
    public async void ShowQuestion()
    {
        if (Players.Count == 0) return;
        if (currentQuestionIndex >= questionsNumber)
        {
            if(!isBlitz)
            {
                Debug.Log("Blitz starts");
                StartBlitz();
            }
            else
            {
                Debug.Log("Blitz has already been started");
            }
            
            return;
        }
        // Rebuilds all icons as dark before the question, so each answer can later recolour a
        // fresh icon.
        CreatePlayerGrid();
        FindObjectOfType<PageManager>().SwitchDoorTransition(questionPageIndex, 0);
        // Regular questions are read in order from the start of the array, using
        // currentQuestionIndex.
        JObject currentQuestion = (JObject)((JArray)currentQuiz["questions"])[currentQuestionIndex];
        string qtext = currentQuestion["text"].ToString();
        questionText.text = qtext;
        JArray qanswers = (JArray)currentQuestion["extra_data"]["answers"];
        // Slots beyond the question's answer count are blanked, so text from a previous question
        // never shows.
        for (int i = 0; i < answerTexts.Length; i++)
            answerTexts[i].text = i < qanswers.Count ? qanswers[i]["text"].ToString() : "";
        for (int i = 0; i < q_answerControllers.Length; i++)
            q_answerControllers[i].SetBackgroundSprites(0);

        // Timer and answer state are reset before the question is broadcast, so an answer that
        // arrives right away is counted against this question.
        timeLeft = questionTime;
        timerRunning = true;
        playerAnswers.Clear();
        answeredUserCount = 0;
        UpdateAnswersSlider();
        JObject message = new JObject
        {
                ["action"] = "send_question",
                ["text"] = qtext,
                ["answers"] = qanswers
        };
        websocket.SendText(message.ToString());
        StartCoroutine(QuestionTimer());
    }
    /// <summary>
    /// Ends either when time runs out or when PlayerAnswerReceived clears timerRunning, and then
    /// scores once.
    /// </summary>
    IEnumerator QuestionTimer()
    {
        while (timerRunning && timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            // Moves the slider from 1 to 0. With 30 s and 12.3 s left it shows 0.41 and the text
            // reads 13.
            timerSlider.value = timeLeft / questionTime;
            timerText.text = Mathf.CeilToInt(timeLeft).ToString();
            yield return null;
        }
        timerRunning = false;
        CheckAnswersAndScore();
        // Must come after CheckAnswersAndScore, which reads the answers of the question at the
        // current index.
        currentQuestionIndex += 1;
        Debug.Log("Next question");
    }

    /// <summary>
    /// A player's later answers to the same question are ignored. The first answer turns their icon
    /// light.
    /// </summary>
    public void PlayerAnswerReceived(string playerName, int answerIndex)
    {
        Debug.Log("PLR1");
        if (!playerAnswers.ContainsKey(playerName))
        {
            Debug.Log("PLR2");
            SetPlayerIconStatus(playerName, "light");
            playerAnswers[playerName] = answerIndex;
            answeredUserCount = playerAnswers.Count;
            UpdateAnswersSlider();
        }
        // When the count of answers reaches the player count, the timer loop stops on its next
        // frame and scoring follows.
        if (answeredUserCount >= Players.Count)
        {
            timerRunning = false;
        }
    }
    void UpdateAnswersSlider()
    {
        // For example, 3 answers from 4 players sets the slider to 0.75. With no players it shows
        // 0.
        answersSlider.value = Players.Count > 0 ? (float)answeredUserCount / Players.Count : 0f;
        answersCountText.text = $"{answeredUserCount}";
    }
    /// <summary>
    /// Recolours each answer slot and the icons of the players who chose it. Players who did not
    /// answer keep their dark icon.
    /// </summary>
    void CheckAnswersAndScore()
    {
        JArray answers = (JArray)((JArray)currentQuiz["questions"])[currentQuestionIndex]["extra_data"]["answers"];

        for (int i = 0; i < answers.Count; i++)
        {
            bool isCorrect = answers[i]["is_correct"].Value<bool>();

            if (i < q_answerControllers.Length)
            {
                // 2 = зелёный, 1 = красный
                q_answerControllers[i].SetBackgroundSprites(isCorrect ? 2 : 1);
            }
            // --- Перекрашиваем иконки игроков
            foreach (var pair in playerAnswers)
            {
                // A player who chose an index beyond the answer count is never matched, so their
                // icon stays light.
                if (pair.Value == i)
                {
                    SetPlayerIconStatus(Players[pair.Key].Name, isCorrect ? "green" : "red");
                    if (isCorrect)
                    {
                        Players[pair.Key].answerCount += 1;
                        // Each correct answer pays three answer costs. With 6000 and 2 questions
                        // the cost is 1000, so a player gains 3000 and reaches 6000 after both.
                        SetPlayerMoney(pair.Key, Players[pair.Key].Money + CalculateAnswerCost()*3);
                        Debug.Log($"Player {Players[pair.Key].Name} new money: {Players[pair.Key].Money}");
                    }
                }
            }
        }
        // The 2.5 passed below lets the coloured results stay visible before the interim results
        // page opens.
        PlayerData.answerCountMax++;
        FindObjectOfType<PageManager>().SwitchDoorTransition(interimResultsPageIndex, 2.5f);
    }

    /// <summary>
    /// Integer division truncates. With questionsNumber 0 this throws DivideByZeroException.
    /// </summary>
    int CalculateAnswerCost()
    {
        return  totalMoney / (3*questionsNumber);
    }

    public void StartBlitz()
    {
        // Set first so that answers arriving from now on go to BlitzPlayerAnswerReceived.
        isBlitz = true;
        currentBlitzIndex = 0; // начнём с первого блиц-вопроса
        // The first blitz question is shown before the start positions below are set, so its
        // end-of-game check sees each player's earlier BlitzPosition, which is 0 unless changed
        // since joining.
        ShowBlitzQuestion();

        Debug.Log("Starting blitz...");

        foreach (var pair in Players)
        {
            // Start position on a 0..9 scale from money out of totalMoney. Example: 3000 of 6000
            // gives round(9*0.5) = 4 (Mathf.RoundToInt rounds 4.5 to the even 4).
            Players[pair.Key].BlitzPosition = Mathf.RoundToInt(9f * (pair.Value.Money / (float)totalMoney));
        }
        FindObjectOfType<PageManager>().SwitchDoorTransition(blitzPageIndex, 0);
    }
    /// <summary>
    /// The game ends at once if any player has reached position 18, if no player is alive, or if
    /// all blitz questions are used. Otherwise it broadcasts the next blitz question and starts its
    /// timer.
    /// </summary>
    public void ShowBlitzQuestion()
    {
        Debug.Log("Next blitz question!");
        bool someoneAlive = false;
        // Сначала проверка, есть ли кто-то живой/не добравшийся до конца по матрёшке
        foreach (var pair in Players)
        {
            Debug.Log($"{pair.Value.Name} {pair.Value.BlitzPosition}");
            if (pair.Value.BlitzPosition >= 18)
            {
                ShowFinalResultsPage();
                return;
            }
            // At least one player with Alive set lets the blitz continue.
            someoneAlive |= pair.Value.Alive;
        }

        if (!someoneAlive)
        {
            Debug.Log("All players died!");
            ShowFinalResultsPage();
            return;
        }
        if (currentBlitzIndex < blitzQuestionsCount)
        {
            // Blitz questions sit right after the regular ones in the array.
            JObject currentQuestion = (JObject)((JArray)currentQuiz["questions"])[questionsNumber + currentBlitzIndex];
            string qtext = currentQuestion["text"].ToString();
            b_questionText.text = qtext;
            JArray qanswers = (JArray)currentQuestion["extra_data"]["answers"];
            for (int i = 0; i < b_answerTexts.Length; i++)
                b_answerTexts[i].text = i < qanswers.Count ? qanswers[i]["text"].ToString() : "";

            // Перекрашиваем фон ответов в нейтральный
            for (int i = 0; i < answerControllers.Length; i++)
                answerControllers[i].SetBackgroundSprites(0);

            blitzTimeLeft = b_questionTime;
            blitzTimerRunning = true;
            blitzPlayerAnswers.Clear();
            JObject message = new JObject
            {
                ["action"] = "send_question",
                ["text"] = qtext,
                ["answers"] = qanswers
            };
            websocket.SendText(message.ToString());

            StartCoroutine(BlitzTimer());
        }
        else
        {
            ShowFinalResultsPage();
        }
    }
    // Обработка ответа от игрока в режиме Блица (без слайдера!)
    public void BlitzPlayerAnswerReceived(string playerName, int answerIndex)
    {
        // Only the first answer per player counts. Unlike the regular round, no icon or slider
        // changes here.
        if (!blitzPlayerAnswers.ContainsKey(playerName))
        {
            blitzPlayerAnswers[playerName] = answerIndex;
            // Если все ответили — сразу переходим к подсчету
            if (blitzPlayerAnswers.Count >= Players.Count)
            {
                Debug.Log("All players answered to blitz!");
                blitzTimerRunning = false;
            }
        }
    }

    IEnumerator BlitzTimer()
    {
        Debug.Log("STARTING BLITZ TIMER");
        // Uses b_questionTime (9 s by default) in place of questionTime. The same early stop
        // applies when everyone has answered.
        while (blitzTimerRunning && blitzTimeLeft > 0)
        {
            blitzTimeLeft -= Time.deltaTime;
            b_timerSlider.value = blitzTimeLeft / b_questionTime;
            b_timerText.text = Mathf.CeilToInt(blitzTimeLeft).ToString();
            yield return null;
        }
        blitzTimerRunning = false;
        CheckBlitzAnswersAndScore();
        // This coroutine scores and advances the index but does not show the next blitz question
        // itself.
        currentBlitzIndex++;
        if (currentBlitzIndex < blitzQuestionsCount)
        {
            Debug.Log($"Blitz timer ended! New question starts after updatng layout");
        }
    }

    /// <summary>
    /// Reads the blitz question at the index before BlitzTimer increments it.
    /// </summary>
    void CheckBlitzAnswersAndScore()
    {
        JArray questions = (JArray)(currentQuiz["questions"]);
        Debug.Log($"Getting question number {questionsNumber + currentBlitzIndex} out of {questions.Count}");
        JObject blitzQuestion = (JObject)(questions[questionsNumber + currentBlitzIndex]);
        JArray answers = (JArray)blitzQuestion["extra_data"]["answers"];
        Debug.Log("Blitz round --------------");
        Debug.Log(blitzQuestion);

        // Loops over the on-screen answer slots that the question fills.
        for (int i = 0; i < b_answerTexts.Length && i < answers.Count; i++)
        {
            bool isCorrect = answers[i]["is_correct"].Value<bool>();
            // Here answerControllers is indexed by the answer slot, so it needs at least as many
            // entries as b_answerTexts.
            answerControllers[i].SetBackgroundSprites(isCorrect ? 2 : 1);
            foreach (var pair in blitzPlayerAnswers)
            {
                // A correct blitz answer always adds 550 and one answer to the count. It moves a
                // player 3 positions only while they are alive: a player starting at 9 reaches 18
                // after three correct answers.
                if (pair.Value == i & isCorrect)
                {
                    SetPlayerMoney(pair.Key, Players[pair.Key].Money + 550);
                    Players[pair.Key].answerCount += 1;
                    if (Players[pair.Key].Alive)
                    {
                        Players[pair.Key].BlitzPosition += 3;
                    }
                    Debug.Log($"{Players[pair.Key].Name} new blitz pos: {Players[pair.Key].BlitzPosition}");
                }
            }
        }
        PlayerData.answerCountMax += 1;
        var layout = FindObjectOfType<BlitzBarPlayerLayout>();
        if (layout != null) //для того, чтобы UpdateLayout вызывался только на странице с полоской
        {
            Debug.Log("Updating layout...");
            layout.UpdateLayout();
        }
    }

    /// <summary>
    /// Sends game_ended to each player, richest first. The next player's diplomatNumber grows by
    /// one, so the richest gets 1. Players with equal money stay in dictionary order.
    /// </summary>
    void ShowFinalResultsPage()
    {

        Debug.Log("THE END!");
        // Resets the mode so that any answers received later go to the regular handler.
        isBlitz = false;
        int diplomatNumber = 0;
        // --- Сортируем игроков по деньгам (убывание) ---
        foreach (var pair in Players.OrderByDescending(p => p.Value.Money))
        {
            diplomatNumber += 1;
            Debug.Log("New balance");
            JObject message = new JObject
            {
                ["action"] = "game_ended",
                ["player"] = pair.Value.Name,
                ["answersCount"] = pair.Value.answerCount,
                ["answerCountMax"] = PlayerData.answerCountMax,
                ["diplomatNumber"] = diplomatNumber
            };
            websocket.SendText(message.ToString());
        }

        // The 4 s delay passed to SwitchDoorTransition comes before the final results page.
        FindObjectOfType<PageManager>().SwitchDoorTransition(finalResultsPageIndex, 4f);
    }

    /// <summary>
    /// Icons are made in Players order, and playerIcons is rebuilt to match, so SetPlayerIconStatus
    /// can find them.
    /// </summary>
    void CreatePlayerGrid(string answeredName = null)
    {
        // Unity destroys these at the end of the frame, so the old children still exist while the
        // new ones are added.
        foreach (Transform child in gridParent)
            Destroy(child.gameObject);

        playerIcons.Clear();

        foreach (var player in Players)
        {
            var p = player.Value;
            var icon = Instantiate(playerIconDarkPrefab, gridParent);
            playerIcons[player.Key] = icon;

            // Ставим скин
            var skinSetter = icon.GetComponent<PlayerSkinSetter>();
            if (skinSetter != null)
            {
                skinSetter.SetSkin(p.SpriteIndex);
            }

            var nameText = icon.GetComponentInChildren<TMPro.TMP_Text>();
            if (nameText != null)
                nameText.text = p.Name;
        }
    }

    // --- Перекрашивание иконки игрока (с сохранением индекса и имени) ---
    public void SetPlayerIconStatus(string playerName, string status)
    {
        // Does nothing before the grid exists, or for a name not in it.
        if (!playerIcons.TryGetValue(playerName, out var oldIcon)) return;

        // Сохраняем позицию
        int siblingIndex = oldIcon.transform.GetSiblingIndex();

        // Получаем SpriteIndex и текст из Players!
        int skinIndex = Players[playerName].SpriteIndex;
        string playerNameText = Players[playerName].Name;

        GameObject prefab = status switch
        {
            "light" => playerIconLightPrefab,
            "green" => playerIconGreenPrefab,
            "red" => playerIconRedPrefab,
            _ => playerIconDarkPrefab
        };

        var newIcon = Instantiate(prefab, oldIcon.transform.parent);
        // The new icon takes the old one's sibling index, so the player keeps the same grid
        // position.
        newIcon.transform.SetSiblingIndex(siblingIndex);

        // --- Устанавливаем скин
        var skinSetter = newIcon.GetComponent<PlayerSkinSetter>();
        if (skinSetter != null)
        {
            skinSetter.SetSkin(skinIndex);
        }

        // --- Надел имя обратно
        var text = newIcon.GetComponentInChildren<TMPro.TMP_Text>();
        if (text != null)
            text.text = playerNameText;

        // The old icon is destroyed only after its position, skin and name have been copied.
        Destroy(oldIcon);
        playerIcons[playerName] = newIcon;
    }
}
