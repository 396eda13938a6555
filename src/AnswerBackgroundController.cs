/*
 * Shows one of the inspector-assigned sprites on this object's SpriteRenderer, chosen by index,
 * and logs and ignores indices outside the array.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerBackgroundController : MonoBehaviour
{
    public Sprite[] backgroundSprites; // Assign your sprites in the inspector

    public void SetBackgroundSprites(int spriteIndex)
    {
        // The accepted range is 0 to Length - 1, so an empty array rejects every index.
        if (spriteIndex < 0 || spriteIndex >= backgroundSprites.Length)
        {
            Debug.LogWarning("Invalid spriteIndex");
            return;
        }
        Debug.Log($"Setting sprite {spriteIndex}");
        this.gameObject.GetComponent<SpriteRenderer>().sprite = backgroundSprites[spriteIndex];
    }
}
