using UnityEngine.UI;

namespace ui {
    /// <summary>
    /// A text whose emoji are drawn by EmojiImage quads from an EmojiConfig atlas. The callers only
    /// set and read the text; drawing is the renderer's part.
    /// </summary>
    public class EmojiText : Text {
    }
}
