// Stand-in for Unity's UI (UnityEngine.UI): the two uGUI components the game holds, as plain state holders.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}
