/*
 * Builds up to six result tickets for the richest players, ranked 1 to 6. Each ticket shows
 * today's date in dd.MM.yyyy. The tickets are rebuilt from scratch every time the object becomes
 * active.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GridTicketLayout : MonoBehaviour
{
    public GameObject playerCardPrefab;
    public Transform cardContainer;

    /// <summary>
    /// Runs on every activation, so the tickets always reflect the current balances.
    /// </summary>
    void OnEnable()
    {
        FillPlayerCards();
    }

    void FillPlayerCards()
    {
        Debug.Log("Filling payers cards");
        // Удаляем всё старое
        foreach (Transform child in cardContainer)
            Destroy(child.gameObject);

        // Порядок побед по убыванию и первые 6
        var top = GameEngine.Instance.Players
            .OrderByDescending(p => p.Value.Money)
            .Take(6);
        // Rank shown on each ticket, starting at 1 for the highest balance.
        int diplomatNumber = 0;
        foreach (var entry in top)
        {
            diplomatNumber += 1;
            var pdata = entry.Value;
            Debug.Log("Player card data:");
            Debug.Log(pdata);
            Debug.Log(pdata.Name);
            Debug.Log(pdata.Money);
            GameObject card = Instantiate(playerCardPrefab, cardContainer);
            var ticket = card.GetComponent<TicketView>();
            ticket.Setup(pdata.Name, pdata.Money, System.DateTime.Now.ToString("dd.MM.yyyy"), pdata.SpriteIndex, diplomatNumber);
        }
    }

}
