/*
 * On start, picks a random tier from a fixed table of count ranges, then fills whichever UI fields
 * are assigned with its one-based number and a random progress count.
 */
using UnityEngine;
using UnityEngine.UI;

public class TEMP_LevelProgressRandomizer : MonoBehaviour {
	private MinMaxLevel[] levels = new MinMaxLevel[10] { new MinMaxLevel (0, 20), new MinMaxLevel (21, 51), new MinMaxLevel (52, 102), new MinMaxLevel (103, 203), 
														new MinMaxLevel (204, 504), new MinMaxLevel (505, 1005), new MinMaxLevel (1006, 2006), new MinMaxLevel (2007, 5007), 
														new MinMaxLevel (5008, 10008), new MinMaxLevel (10009, 20009) };
	public Text levelText;
	public Slider progresSlider;
	public Text levelProgressText;

	void Start () {
		int level = UnityEngine.Random.Range (0, levels.Length);
		// The integer Random.Range excludes its upper bound, so +1 makes maxCount reachable;
		// subtracting minCount gives 0..width, e.g. tier (21, 51) yields 0..30.
		int levelCount = UnityEngine.Random.Range (levels [level].minCount, levels [level].maxCount + 1) - levels [level].minCount;
		int maxDist = levels [level].maxCount - levels [level].minCount;

		if (levelText != null)
			levelText.text = (level + 1).ToString ();

		if (progresSlider != null)
			progresSlider.value = (float)levelCount / maxDist;

		if (levelProgressText != null)
			levelProgressText.text = levelCount.ToString ("N0") + " / " + maxDist.ToString ("N0");
	}

	struct MinMaxLevel {
		public int minCount, maxCount;

		public MinMaxLevel (int min, int max) {
			minCount = min;
			maxCount = max;
		}
	}
}
