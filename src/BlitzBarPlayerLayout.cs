/*
 * Gives each player in GameEngine.Instance.Players an icon on its own horizontal lane and slides
 * the icon toward an X derived from its BlitzPosition. UpdateLayout spawns any missing icons, sets
 * new targets and advances a black square, and Update then moves the icons and the square one step
 * per frame. Once every target is reached after an UpdateLayout call, Update asks gameEngine to
 * show the blitz question once. While the square moves, any alive player whose icon is behind the
 * square's offset is marked dead and hidden.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using TMPro;

public class BlitzBarPlayerLayout : MonoBehaviour
{
    public GameObject playerPrefab;
    public Transform barParent;
    public float minX;
    public float minY;
    public float maxX = 3400f;
    public float maxY = 1200f;
    public int blitzMin = 0;
    public int blitzMax = 10;
    public float moveSpeed = 2f; // Adjust as needed

    /// <summary>
    /// UpdateLayout sets this flag and Update clears it once the question is triggered, so each
    /// layout pass leads to at most one ShowBlitzQuestion call.
    /// </summary>
    public bool transition_enabled = false;

    public GameEngine gameEngine;

    [Header("Black Square")]
    public RectTransform blackSquareRect; // Assign in inspector
    public float blackSquareStartX = -3300f;
    public float blackSquareZeroX = -3300f; // Custom zero position
    public float blackSquareMoveDistance = 585f; // Adjust as desired
    private float blackSquareTargetX;
    private bool blackSquareMoving = false;

    private Dictionary<string, GameObject> spawnedPlayers = new Dictionary<string, GameObject>();
    private Dictionary<string, Vector2> targetPositions = new Dictionary<string, Vector2>();

    void OnEnable()
    {
        // UpdateLayout sets the transition flag and advances the square's target, but the lines
        // after it clear the flag and reset the square. Enabling the object therefore only places
        // the icons, without triggering a question or moving the square.
        UpdateLayout();
        transition_enabled = false;
        // Reset black square position and state
        if (blackSquareRect != null)
        {
            blackSquareRect.anchoredPosition = new Vector2(blackSquareStartX, blackSquareRect.anchoredPosition.y);
            blackSquareTargetX = blackSquareStartX;
            blackSquareMoving = false;
            blackSquareRect.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        // Move icons towards their target
        List<string> reached = new List<string>();
        foreach (var kvp in spawnedPlayers)
        {
            string username = kvp.Key;
            GameObject icon = kvp.Value;
            if (targetPositions.TryGetValue(username, out Vector2 target))
            {
                RectTransform rt = icon.GetComponent<RectTransform>();
                // Within 2 units the icon snaps onto its target and leaves targetPositions, so an
                // empty targetPositions means every icon has arrived.
                if ((target - rt.anchoredPosition).magnitude > 2f)
                {
                    rt.anchoredPosition = Vector2.MoveTowards(rt.anchoredPosition, target, moveSpeed * Time.deltaTime);
                }
                else
                {
                    rt.anchoredPosition = target;
                    reached.Add(username); // Use reached list to update positions
                }
            }
        }
        foreach (var username in reached)
        {
            targetPositions.Remove(username);
        }
        // Check if all icons reached their targets
        if (targetPositions.Count == 0 && transition_enabled)
        {
            // All icons reached their lines
            Debug.Log("All icons reached their lines!");

            gameEngine.ShowBlitzQuestion();

            transition_enabled = false; // Prevent repeated event
        }

        // Animate black square
        if (blackSquareMoving && blackSquareRect != null)
        {
            Vector2 pos = blackSquareRect.anchoredPosition;
            // Speed scales with both fields: 585 * 2 gives 1170 units per second, so one 585-unit
            // advance takes about half a second.
            float moveStep = blackSquareMoveDistance * Time.deltaTime * moveSpeed;
            float newX = Mathf.MoveTowards(pos.x, blackSquareTargetX, moveStep);
            blackSquareRect.anchoredPosition = new Vector2(newX, pos.y);

            // Check for player collision
            foreach (var kvp in spawnedPlayers)
            {
                string username = kvp.Key;
                GameObject icon = kvp.Value;
                if (gameEngine.Players.TryGetValue(username, out var playerData) && playerData.Alive)
                {
                    RectTransform iconRT = icon.GetComponent<RectTransform>();
                    // Use custom zero position
                    if (blackSquareRect.anchoredPosition.x- blackSquareZeroX >= iconRT.anchoredPosition.x)
                    {
                        playerData.Alive = false;
                        icon.SetActive(false);
                        Debug.Log($"Player {username} is caught by black square and is dead.");
                    }
                }
            }
        }
    }

    public void UpdateLayout()
    {
        transition_enabled = true;
        int playerCount = GameEngine.Instance.Players.Count;
        // Lanes start at minY and step downward: minY 0, maxY 1200 and three players give Y values
        // of 0, -400 and -800. With no players the loop never runs, so this quotient is unused.
        float vStep = (maxY - minY) / playerCount;
        float y = minY;
        
        foreach (var kvp in GameEngine.Instance.Players)
        {
            string username = kvp.Key;
            GameEngine.PlayerData data = kvp.Value;
            if (!spawnedPlayers.ContainsKey(username))
            {
                GameObject icon = Instantiate(playerPrefab, barParent);
                var text = icon.GetComponentInChildren<TMP_Text>();
                if (text != null) text.text = username;
                spawnedPlayers[username] = icon;

                // Set initial position at start line
                icon.GetComponent<PlayerSkinSetter>().SetSkin(data.SpriteIndex);
				icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(minX, y);
            }

            // Calculate target X based on blitzPosition
            float targetX = ((maxX - minX) * (data.BlitzPosition / 18f)) + minX;
            Vector2 targetPos = new Vector2(targetX > maxX ? maxX : targetX, y);
            targetPositions[username] = targetPos;
            Debug.Log(string.Format("{0} new position {1}", username, targetPos));

            y -= vStep;
        }

        if (blackSquareRect != null)
        {
            // Set target for black square
            blackSquareTargetX += blackSquareMoveDistance;
            blackSquareMoving = true;
            Debug.Log($"Black square move to {blackSquareTargetX}");
        }
    }
}
