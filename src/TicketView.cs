/*
 * Fills a ticket card with a name, points, a date and a number. A style picked by index then sets
 * the panel colours, the name colour and the icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TicketView : MonoBehaviour
{
    [Header("UI Элементы")]

    public SpriteRenderer leftPanel;       // Левая цветная полоска
    public SpriteRenderer rightPanel;       // Основная правая панель
    public SpriteRenderer iconImage;        // Иконка в нижнем левом углу
    public TMP_Text nameText;          // Имя игрока
    public TMP_Text pointsText;        // Очки
    public TMP_Text dateText;          // Дата получения
    public TMP_Text diplomatNumberText;  // Диплом № земли

    [Header("Стили (элементы массива 0, 1, 2, 3)")]
    public int baseStyleIndex = 0; // Индекс исходного стиля
    public TicketStyle[] styles;

    /// <summary>
    /// One visual variant: the icon sprite and the colour shared by both panels and the name text.
    /// </summary>
    [System.Serializable]
    public struct TicketStyle
    {
        public Sprite icon;          
        public Color backgroundColor; 
    }

    public void Setup(string name, int points, string date, int styleIndex, int diplomatNumber)
    {
        nameText.text = name;
        // Prints the integer as is, e.g. 42 becomes "42".
        pointsText.text = points.ToString("0");
        dateText.text = "дата: " + date;
        // e.g. diplomatNumber 7 gives "№ 7 дипломат земли".
        diplomatNumberText.text = "№ " + diplomatNumber.ToString("0") + " дипломат земли";

        // An out-of-range index still updates the texts but leaves the colours and the icon as
        // they were.
        if (styleIndex >= 0 && styleIndex < styles.Length)
        {
            Debug.Log("Card1111");
            // Writes alpha 1 into the stored array element itself, so the style's colour stays
            // opaque for later calls too, whatever alpha was set in the inspector.
            styles[styleIndex].backgroundColor.a = 1f;
            rightPanel.color = styles[styleIndex].backgroundColor;
            iconImage.sprite = styles[styleIndex].icon;
            leftPanel.color = styles[styleIndex].backgroundColor;

            nameText.color = styles[styleIndex].backgroundColor;

        }
    }
}
