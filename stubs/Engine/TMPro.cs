// Stand-in for TextMeshPro (TMPro): not its code, only the members that src/ calls. Text is kept, not drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public Color color = new Color(1f, 1f, 1f);
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}
