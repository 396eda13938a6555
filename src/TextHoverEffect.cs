/*
 * Enlarges and recolours this object's TMP text while the pointer is over it, and moves an
 * optional icon beside it. On exit, the normal size, the normal colour and the icon position saved
 * in Start are restored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class TextHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Настройки текста")]
    public float hoverFontSize = 160f; // размер текста при наведении
    public float normalFontSize = 100f; // нормальный размер текста

    [Header("Настройки иконки")]
    public RectTransform icon; // иконка
    public Vector3 iconOffset = new Vector3(-100f, 0f, 0f); // отступ иконки при наведении
    public Color hoverColor;
    public Color normalColor;

    private TMP_Text text;
    private Vector3 originalIconPos;

    void Start()
    {
        // The text must be on this same object; the pointer handlers use it without a null check.
        text = GetComponent<TMP_Text>();

        if (icon != null)
        {
            // The resting position is captured once, so OnPointerExit always returns the icon
            // here.
            originalIconPos = icon.localPosition;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        text.fontSize = hoverFontSize;

        if (icon != null)
        {
            // With text at (0, 50, 0) and the default offset, the icon goes to (-100, 50, 0) in
            // its own parent's local space.
            icon.localPosition = transform.localPosition + iconOffset;
        }
        text.color = hoverColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        text.fontSize = normalFontSize;

        if (icon != null)
        {
            icon.localPosition = originalIconPos;
        }
        text.color = normalColor;
    }
}
