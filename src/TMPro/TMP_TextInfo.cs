/*
 * Text element kind plus per-page layout data, a character range and vertical metrics, and
 * per-sprite indices into characters and vertices.
 */
namespace TMPro
{
	public enum TMP_TextElementType {Character, Sprite};

	
	// Structures
	public struct TMP_PageInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;

		public float ascender;
		public float baseLine;
		public float descender;
	}
	
	
	public struct TMP_SpriteInfo
	{
		public int spriteIndex;
		public int characterIndex;
		public int vertexIndex;
	};
}
