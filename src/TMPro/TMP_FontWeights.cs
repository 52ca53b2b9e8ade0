/*
 * Serializable pair of font assets, regular and italic, for one weight.
 */
using UnityEngine;


namespace TMPro
{
	[System.Serializable]
	public struct TMP_FontWeights
	{
		public TMP_FontAsset regularTypeface;
		public TMP_FontAsset italicTypeface;
	}
}
