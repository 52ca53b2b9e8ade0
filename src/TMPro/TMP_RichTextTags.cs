/*
 * Rich text tag units and value types, and a tag attribute located by start index, length and hash
 * code.
 */
using UnityEngine;


namespace TMPro
{
	public enum TagUnits { Pixels, FontUnits, Percentage };
	public enum TagType { None, NumericalValue = 1, StringValue = 2, ColorValue = 4 };



	public struct TagAttribute
	{
		public int startIndex;
		public int length;
		public int hashCode;
	}
}
