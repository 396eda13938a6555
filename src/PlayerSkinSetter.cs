/*
 * Sets the sprite of a named child's SpriteRenderer to one entry of the skins array, chosen by
 * index.
 */
using UnityEngine;

public class PlayerSkinSetter : MonoBehaviour
{
    [Header("Настройки")]
    public Sprite[] skins; // Массив спрайтов скинов
    public string spriteChildName = "cat"; // Имя дочернего объекта со спрайтом

    public void SetSkin(int index)
    {
        Transform spriteChild = transform.Find(spriteChildName);

        if (spriteChild != null)
        {
            SpriteRenderer renderer = spriteChild.GetComponent<SpriteRenderer>();

            // A missing child, a missing renderer or an index outside skins leaves the current
            // sprite unchanged.
            if (renderer != null && index >= 0 && index < skins.Length)
            {
                renderer.sprite = skins[index];
            }
        }
    }
}
