// Stand-in for TMPro (TextMeshPro): text components as value holders, links read from <link> tags; nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
    }

    public struct TMP_LinkInfo
    {
        internal string mLinkID;

        public string GetLinkID() { return mLinkID; }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex sLink = new Regex("<link=[\"']?([^\"'>]*)[\"']?>", RegexOptions.IgnoreCase);

        public virtual string text { get; set; } = "";

        public void SetText(string sourceText) { text = sourceText; }

        public TextAlignmentOptions alignment { get; set; }

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        // The links of the current text, in order.
        public TMP_TextInfo textInfo
        {
            get
            {
                var matches = sLink.Matches(text ?? "");
                var info = new TMP_TextInfo { linkInfo = new TMP_LinkInfo[matches.Count] };
                for (int i = 0; i < matches.Count; i++)
                    info.linkInfo[i].mLinkID = matches[i].Groups[1].Value;
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The world-space text; its sorting order is its renderer's.
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public static class TMP_TextUtilities
    {
        // There is no rendered text to hit, so no link is ever under the position.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
    }
}
