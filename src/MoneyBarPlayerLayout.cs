/*
 * Places one icon per player from GameEngine.Instance.Players on a bar, with the x position set by
 * the player's money and the y position by the player's order in the list. UpdateLayout runs on
 * each enable. It creates icons that are still missing, stores a target for every player and
 * raises showQuestionFlag. Update then moves each icon toward its target at moveSpeed per second
 * and drops each target it reaches. When no targets remain and the flag is up, Update clears the
 * flag and calls GameEngine.Instance.ShowQuestion once.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoneyBarPlayerLayout : MonoBehaviour
{
    [Header("Настройки размещения")]
    public float minX;
    public float maxX = 3400f;
    public float minY;
    public float maxY = 1200f;

    public int moneyMin = 0;
    public int moneyMax = 5500;

    [Header("Скорость движения")]
    public float moveSpeed = 1f; // пикселей в секунду

    [Header("Prefab игрока")]
    public GameObject playerPrefab;
    public Transform barParent; // Parent UI, где создаются объекты

    /// <summary>
    /// Icons keyed by player id; they persist across enables, so each player gets only one icon.
    /// </summary>
    private Dictionary<string, GameObject> spawnedPlayers = new();
    /// <summary>
    /// Pending destinations; an id is present only while its icon is still travelling.
    /// </summary>
    private Dictionary<string, Vector2> targetPositions = new();

    private bool showQuestionFlag;

    void OnEnable()
    {
        UpdateLayout();
    }

    void Update()
    {
        // Ids that arrive this frame; their targets are removed after the loop, and those icons
        // are not moved again until UpdateLayout sets new targets.
        List<string> reached = new();
        foreach (var entry in spawnedPlayers)
        {
            var playerId = entry.Key;
            var playerObj = entry.Value;

            if (targetPositions.TryGetValue(playerId, out var targetPos))
            {
                RectTransform rt = playerObj.GetComponent<RectTransform>();
                // Within 2 units the icon snaps to its target; MoveTowards never steps past it.
                if ((targetPos - rt.anchoredPosition).magnitude > 2)
                {
                    rt.anchoredPosition = Vector2.MoveTowards(rt.anchoredPosition, targetPos, moveSpeed * Time.deltaTime);
                }
                else
                {
                    reached.Add(playerId);
                    rt.anchoredPosition = targetPos;
                }
            }
        }

        foreach (var playerId in reached)
        {
            targetPositions.Remove(playerId);
        }
        // The flag makes ShowQuestion fire once per layout pass rather than on every idle frame.
        if (targetPositions.Count == 0 && showQuestionFlag)
        {
            showQuestionFlag = false;
            GameEngine.Instance.ShowQuestion();
        }
    }

    private void UpdateLayout()
    {
        showQuestionFlag = true;
        // Row spacing, e.g. 4 players with the defaults gives 1200 / 4 = 300, so the rows sit at y
        // = 0, -300, -600 and -900.
        float padding = (maxY - minY) / GameEngine.Instance.Players.Count;
        float y = minY;
        foreach (var playerId in GameEngine.Instance.Players.Keys)
        {
            // Existing icons keep their current position and only get a new target, so they slide
            // from wherever they are.
            if (!spawnedPlayers.ContainsKey(playerId))
            {
                var playerObj = GameObject.Instantiate(playerPrefab, barParent);
                var text = playerObj.GetComponentInChildren<TMPro.TMP_Text>();
                if (text != null)
                {
                    text.text = playerId;
                }
                PlayerSkinSetter skin = playerObj.GetComponent<PlayerSkinSetter>(); 
                if (skin != null)
                {
                   skin.SetSkin(GameEngine.Instance.Players[playerId].SpriteIndex);
                }
                spawnedPlayers[playerId] = playerObj;
                // A new icon starts at the left edge of its row and then travels right to its
                // money position.
                playerObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(minX, y);
                Debug.Log("Player icon instant " + playerId);
                Debug.Log(playerObj.transform.position);
            }
            var money = GameEngine.Instance.Players[playerId].Money;

            // Linear map of money from moneyMin to moneyMax onto the bar, e.g. 2750 of 0..5500 gives
            // 1700 + minX; money above moneyMax stops at maxX.
            float x = ((maxX - minX) * (money - moneyMin) / (moneyMax- moneyMin)) + minX;

            // Only the upper end is clamped; money below moneyMin gives an x left of minX.
            Vector2 targetPos = new Vector2(x > maxX ? maxX : x, y);
            Debug.Log("Player target " + playerId);
            Debug.Log(targetPos);
            targetPositions[playerId] = targetPos;

            y -= padding;
        }
    }
}
