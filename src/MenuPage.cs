using UnityEngine;
using UnityEngine.UI;

public class MenuPage : MonoBehaviour
{
    public Button continueButton; // Кнопка "Продолжить"
    public PageManager pageManager; // Ссылка на твой менеджер страниц

    public int nextPageIndex = 2; // Индекс страницы, на которую переходим (поставь нужный!)
    public GameEngine gameEngine;

    void Start()
    {
        continueButton.onClick.AddListener(OnContinueClicked);
    }

    void OnContinueClicked()
    {
        // Меняем страницу через твой PageManager
        pageManager.SwitchDoorTransition(nextPageIndex, 0f);
        gameEngine.CreateRoom();
    }
}
