using UnityEngine.UI;

namespace ui {

	/// <summary>
	/// A Text that may hold emoji; with no glyph renderer here it is a plain Text.
	/// </summary>
	public class EmojiText : Text {
	}
}
