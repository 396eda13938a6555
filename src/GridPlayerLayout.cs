/*
 * Shows a lobby grid with a fixed columns × rows number of cells. Cells for joined players carry
 * their name and skin, and the rest are filled with empty placeholders. The grid rebuilds every
 * time GameEngine raises OnPlayersChanged, which includes changes to money and alive state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GridPlayerLayout : MonoBehaviour
{
    public GameObject playerPrefab;
    public GameObject emptyPrefab;
    public Transform gridParent;

    public int columns = 10;
    public int rows = 3;

    private List<GameObject> spawnedSlots = new List<GameObject>();

    void Start()
    {
        // Uses Start so that GameEngine.Awake has already set Instance. The immediate call shows
        // players who joined before this object existed.
        GameEngine.Instance.OnPlayersChanged += UpdateGrid;
        UpdateGrid();
    }

    public void UpdateGrid()
    {
        // 1. Очищаем старые ячейки
        foreach (var go in spawnedSlots)
            Destroy(go);
        spawnedSlots.Clear();

        // 2. Создаём активные ячейки для уже добавленных игроков
        var playersList = new List<string>(GameEngine.Instance.Players.Keys);
        // With the default 10 × 3 only the first 30 players, in dictionary key order, get cells.
        // Later players are not shown.
        int playerCount = Mathf.Min(playersList.Count, columns * rows);
        Debug.Log(playerCount);

        for (int i = 0; i < playerCount; i++)
        {
            var obj = Instantiate(playerPrefab, gridParent);
            var txt = obj.GetComponentInChildren<TMP_Text>();
            if (txt != null)
                txt.text = playersList[i];
            var p = GameEngine.Instance.Players[playersList[i]];
            var playerSprite = obj.GetComponent<PlayerSkinSetter>();
            if (playerSprite != null)
            {
                playerSprite.SetSkin(p.SpriteIndex);
            }
            spawnedSlots.Add(obj);
        }

        // 3. Добиваем пустыми до общего числа ячеек
        int totalCells = columns * rows;
        // Pads to exactly columns × rows cells. With 4 players and 30 cells this adds 26
        // placeholders.
        for (int i = playerCount; i < totalCells; i++)
        {
            var empty = Instantiate(emptyPrefab, gridParent);
            spawnedSlots.Add(empty);
        }
    }

    /// <summary>
    /// Unsubscribes so that a destroyed layout is no longer invoked by the singleton's event.
    /// </summary>
    private void OnDestroy()
    {
        if (GameEngine.Instance != null)
        {
            GameEngine.Instance.OnPlayersChanged -= UpdateGrid;
        }
    }
}
