// Stand-in for Unity's UI and TextMesh Pro: a text component that keeps what it was given.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; private set; } = "";

        public Color outlineColor { get; set; }

        public void SetText(string sourceText) => text = sourceText;
    }
}
