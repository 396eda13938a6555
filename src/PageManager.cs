using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class PageManager : MonoBehaviour
{
    [Header("Страницы")]
    public GameObject[] pages;
    public int startPageIndex = 0;

    [Header("Анимация")]
    public float fageSpeed = 4f;
    public int currentPageIndex = 0;

    public Animator doorAnimator;
    public void Start()
    {
        // Показываем стартовую страницу, остальные выключаем
        ShowPage(startPageIndex);
    }
    public void ShowPage(int pageIndex)
    {
        currentPageIndex = pageIndex;
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(i == pageIndex);

        }
    }

    // Публичный метод для переключения страниц с анимацией
    public void SwitchPageFade(int newPage)
    {
        StartCoroutine(FadeTransition(newPage));
    }

    /// <summary>
    /// Cross-fades over roughly fageSpeed seconds: a larger value gives a slower fade.
    /// </summary>
    private IEnumerator FadeTransition(int newPage)
    {
        // Получаем CanvasGroup текущей и нужной страницы
        CanvasGroup oldGroup = pages[currentPageIndex].GetComponent<CanvasGroup>();
        // Both pages need a CanvasGroup, otherwise this throws.
        CanvasGroup newGroup = pages[newPage].GetComponent<CanvasGroup>();

        // Включаем целевую страницу перед анимацией
        newGroup.alpha = 0f; // Важно: начинаем с невидимого состояния
        // Alpha is zeroed before activation so the new page never flashes at full opacity for a
        // frame.
        newGroup.gameObject.SetActive(true);

        float t = 0f;

        // Плавный переход между страницами
        while (t < 1f)
        {
            t += Time.deltaTime / fageSpeed; // fageSpeed контролирует скорость анимации
            // t can pass 1 on the last frame, so the alphas are clamped after the loop.
            oldGroup.alpha = 1f - t; // Постепенно уменьшаем старую страницу
            newGroup.alpha = t;      // Постепенно увеличиваем новую страницу

            yield return null; // Ждём следующий кадр
        }

        // В конце обеспечиваем корректное отображение
        oldGroup.alpha = 0f;
        // If newPage equals the current page, the page stays shown.
        oldGroup.gameObject.SetActive(oldGroup == newGroup);

        newGroup.alpha = 1f;

        // Обновляем активную страницу
        currentPageIndex = newPage;
    }


    public void SwitchDoorTransition(int newPage, float delay = 0f)
    {
        StartCoroutine(AsyncSwitchDoorTransition(newPage, delay));
    }

    /// <summary>
    /// The waits are tied to the door animation: the page swaps at 1.55 s, while the door is
    /// presumably closed.
    /// </summary>
    public IEnumerator AsyncSwitchDoorTransition(int nextPage, float delay = 0)
    {
        Debug.Log("Closing door...");
        yield return new WaitForSeconds(delay);
        doorAnimator.SetTrigger("Play");
        yield return new WaitForSeconds(1.55f);
        ShowPage(nextPage);
        // This final wait only delays the coroutine's end and has no visible effect.
        yield return new WaitForSeconds(1.3f);
    }


}
