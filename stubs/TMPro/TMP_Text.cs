// Stand-in for TextMesh Pro's text components (Unity Technologies); nothing is laid out or drawn.
using UnityEngine;

namespace TMPro
{
    public struct TMP_LineInfo
    {
        public int characterCount;
        public int lastCharacterIndex;
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public class TMP_Text : MonoBehaviour
    {
        string content = "";

        public Color color { get; set; } = Color.white;
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        // Lines are cut only at line breaks: no font, so no wrapping.
        public string text
        {
            get => content;
            set
            {
                content = value ?? "";
                var lines = content.Length == 0 ? new string[0] : content.Split('\n');
                // textInfo is refilled on every set, where TextMesh Pro fills it only when it
                // rebuilds the mesh.
                textInfo.lineCount = lines.Length;
                textInfo.lineInfo = new TMP_LineInfo[lines.Length];
                int start = 0;
                for (int i = 0; i < lines.Length; i++)
                {
                    textInfo.lineInfo[i] = new TMP_LineInfo
                    {
                        characterCount = lines[i].Length,
                        lastCharacterIndex = start + lines[i].Length - 1
                    };
                    start += lines[i].Length + 1;
                }
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
