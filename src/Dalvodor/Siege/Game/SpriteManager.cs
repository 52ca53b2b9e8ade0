using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The shared art of the menus, set in the inspector: icons, card and package sprites, rarity
	/// and rank colors (indexed by the enum's integer value), the chest prefabs, and materials.
	/// </summary>
	public class SpriteManager : MonoBehaviour
	{
		public static SpriteManager instance;

		public Material grayscaleMat;
		public Material heroicTitanBorderMaterial;

		public Color[] runeRankColors;
		public Color[] cardRarityColor;
		public Color[] cardHighlightColor;
		public Color[] challengesLightColors;
		public Color[] challengesDarkColors;
		public Color[] challengesDarkestColors;
		public Color XPBarNormal;
		public Color XPBarUpgrade;

		public Sprite dustIcon;
		public Sprite goldIcon;
		public Sprite gemIcon;
		public Sprite chestIcon;
		public Sprite cardIcon;
		public Sprite checkIcon;
		public Sprite goldCardSprite;
		public Sprite gemCardSprite;
		public Sprite dustCardSprite;
		public Sprite universalCommon;
		public Sprite universalUncommon;
		public Sprite universalRare;
		public Sprite universalHeroic;
		public Sprite universalTitan;
		public Sprite normalUpgradeBG;
		public Sprite upgradeUpgradeBG;
		public Sprite normalUpgradeArrow;
		public Sprite upgradeUpgradeArrow;

		public Sprite[] tierIcons;
		public Sprite[] cardSprites;
		public Sprite[] runeIcons;
		public Sprite[] challengeIcons;
		public Sprite[] goldPackageSprites;
		public Sprite[] gemPackageSprites;
		public List<Sprite> clanIcons;
		public List<Sprite> clanBorders;
		public List<Sprite> clanBackgrounds;

		/// <summary>One prefab per chest, told apart by its chestId and tier.</summary>
		public List<ChestUI> chestPrefabs;

		private void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Dresses a card: its picture (cardSprites by card id), the border in its rarity color,
		/// the heroic border material, and the titan border shown only for titans.
		/// </summary>
		public void SetCardArt(int cardId, Image face, Image border, Image titanBorder)
		{
			face.sprite = cardSprites[cardId];
			Rarity rarity = GameMaster.instance.MetaRuleset.GetCardRule(cardId).Rarity;
			border.color = cardRarityColor[(int)rarity];
			border.material = rarity == Rarity.Heroic ? heroicTitanBorderMaterial : null;
			titanBorder.gameObject.SetActive(rarity == Rarity.Titan);
		}

		/// <summary>
		/// Puts the art of the chest in the place of the old one (same parent, position, size and
		/// order) and destroys the old one; callers keep the returned object. The old one stays
		/// when it already shows that chest or when no prefab of that chest exists.
		/// </summary>
		public ChestUI ReplaceChestUI(int chestId, int tier, ChestUI old)
		{
			if (old != null && old.chestId == chestId && old.tier == tier)
			{
				return old;
			}
			// The prestige tier's own art if there is one, else the chest's first.
			ChestUI prefab = chestPrefabs.Find(c => c != null && c.chestId == chestId && c.tier == tier);
			if (prefab == null)
			{
				prefab = chestPrefabs.Find(c => c != null && c.chestId == chestId);
			}
			if (prefab == null)
			{
				return old;
			}
			Transform place = old.transform;
			ChestUI chest = Instantiate(prefab, place.parent);
			chest.tier = tier;
			chest.gameObject.SetActive(old.gameObject.activeSelf);
			RectTransform rect = chest.GetComponent<RectTransform>();
			RectTransform oldRect = old.GetComponent<RectTransform>();
			rect.anchoredPosition = oldRect.anchoredPosition;
			rect.sizeDelta = oldRect.sizeDelta;
			rect.localScale = oldRect.localScale;
			rect.localRotation = oldRect.localRotation;
			rect.SetSiblingIndex(place.GetSiblingIndex());
			Destroy(old.gameObject);
			return chest;
		}
	}
}
