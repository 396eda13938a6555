/*
 * Gives its Button a brief pressed look on click by shrinking it to pressedScale and swapping in
 * pressedSprite, then restores the sprite and scale recorded in Start after 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterAuthButton : MonoBehaviour
{
    public Sprite pressedSprite;
    public Vector3 pressedScale = new Vector3(0.9f, 0.9f, 1f);

    private Sprite defaultSprite;
    private Vector3 defaultScale;
    private Image img;

    void Start()
    {
        img = GetComponent<Image>(); // works even if attached to the <Button>
        defaultSprite = img.sprite;
        defaultScale = transform.localScale;
        GetComponent<Button>().onClick.AddListener(OnPress);
    }

    public void OnPress()
    {
        transform.localScale = pressedScale;
        img.sprite = pressedSprite;
        // Invoke finds ResetButton by name, so renaming that method silently stops the reset.
        Invoke("ResetButton", 0.1f); // return after 0.1s
    }

    void ResetButton()
    {
        transform.localScale = defaultScale;
        img.sprite = defaultSprite;
    }
}
