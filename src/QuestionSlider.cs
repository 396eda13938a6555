/*
 * Shows a slider's current value and its maximum as whole numbers, and keeps the value label in
 * sync through onValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestionSlider : MonoBehaviour
{
    public Slider slider;
    public TMP_Text valueText;
    public TMP_Text maxText;

    private void Start()
    {
        // Обновляем текст при изменении значения
        UpdateText(slider.value);
        // The initial value is written first because the listener fires only on later changes.
        slider.onValueChanged.AddListener(UpdateText);

    }

    private void UpdateText(float val)
    {
        valueText.text = val.ToString("0"); // Без дробной части
    }

    public void SetSliderRange(float min, float max)
    {
        slider.minValue = min;
        slider.maxValue = max;
        // The "0" format rounds to a whole number, e.g. 5500.4 shows as "5500".
        maxText.text = max.ToString("0"); // Обновляем максимум
    }
}
