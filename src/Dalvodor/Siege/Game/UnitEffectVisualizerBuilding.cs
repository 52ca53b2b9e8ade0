/*
 * Spawns particle effects for towers and castles on top of the team-color unit effect, and
 * replaces them with a short end effect when the effect is removed. Init picks a prefab variant by
 * the team's material index, leaves castle effects in world space, parents tower effects to the
 * unit, and feeds the optional tick effect into playOnTick. RemoveEffect undoes this for buildings
 * and defers to the base class for every other unit.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class UnitEffectVisualizerBuilding : UnitEffectVisualizerTeamColor
	{
		public GameObject[] towerEffect;
		public GameObject[] towerTickEffect;
		public GameObject[] towerEndEffect;
		public GameObject[] castleEffect;
		public GameObject[] castleTickEffect;
		public GameObject[] castleEndEffect;

		/// <summary>
		/// Scale applied to buildings that are neither castles nor towers.
		/// </summary>
		public float nonKingdomTowerScale = 0.6f;

		bool isBuilding = false;
		bool isTower = false;
		bool isCastle = false;
		IUnityUnitVisualizer UnitV;
		GameObject unitEffect;
		GameObject tickEffect;
		GameObject unitEndEffectPrefab;

		public override void Init( Unit unit )
		{
			if (unit.unitStatsModifier.lifeStat.isBuilding) {
				isBuilding = true;
				// Team material index 0 uses the first prefab of each array; any other index uses
				// the second.
				int buildingIndex = (GameCoordinator.instance.teamMaterialIndex [unit.playerIndex] == 0) ? 0 : 1;
				isTower = unit.unitStatsModifier.unitStats.lifeStat.isTower;
				isCastle = unit.unitStatsModifier.unitStats.lifeStat.isCastle;

				UnitV = unit.unitVisualizer as IUnityUnitVisualizer;
				if (UnitV != null) {

					GameObject effectPrefab = null;
					GameObject tickEffectPrefab = null;

					if (isCastle) {
						effectPrefab = castleEffect [buildingIndex];
						unitEndEffectPrefab = castleEndEffect [buildingIndex];

						// The tick arrays may be shorter than the others; a missing entry means
						// the building gets no tick effect.
						if (castleTickEffect.Length > buildingIndex) {
							tickEffectPrefab = castleTickEffect [buildingIndex];
						}
					} else {
						effectPrefab = towerEffect [buildingIndex];
						unitEndEffectPrefab = towerEndEffect [buildingIndex];

						if (towerTickEffect.Length > buildingIndex) {
							tickEffectPrefab = towerTickEffect [buildingIndex];
						}
					}

					unitEffect = GameObject.Instantiate (effectPrefab, UnitV.transform.position, effectPrefab.transform.rotation);

					if (tickEffectPrefab != null) {
						// Uses the main prefab's rotation, so the tick and main effects line up.
						tickEffect = GameObject.Instantiate (tickEffectPrefab, UnitV.transform.position, effectPrefab.transform.rotation);
					}

					if (isCastle) {
						// Castle effects stay unparented, and for player index 1 they are turned
						// 180 degrees about the Y axis.
						if (unit.unitStatsModifier.unitStats.playerIndex == 1) {
							unitEffect.transform.Rotate (new Vector3 (0f, 180f, 0f));

							if (tickEffect != null) {
								tickEffect.transform.Rotate (new Vector3 (0f, 180f, 0f));
							}
						}
					} else {
						unitEffect.transform.parent = UnitV.transform;
						if (tickEffect != null) {
							tickEffect.transform.parent = UnitV.transform;
						}

						// Inside this branch the building is not a castle, so this scales only
						// buildings that are also not towers.
						if (!isTower) {
							unitEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;

							if (tickEffect != null) {
								tickEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
							}
						}
					}
				}
			}

			base.Init( unit );

			// Set after base.Init, so this array is the one in place when Init returns.
			if (tickEffect != null) {
				playOnTick = new ParticleSystem[1];
				playOnTick[0] = tickEffect.GetComponent<ParticleSystem> ();
			}
		}

		public override void RemoveEffect()
		{
			if (!isBuilding) {
				base.RemoveEffect();
				return;
			}

			if (unitEndEffectPrefab != null) {
				GameObject endEffect = GameObject.Instantiate (unitEndEffectPrefab, unitEffect.transform.position, unitEffect.transform.rotation);
				if (!isCastle && !isTower) {
					endEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
				}
				// The end effect lives for one second.
				Destroy (endEffect, 1f);
			}

			Destroy(unitEffect);
			if (tickEffect != null) {
				Destroy(tickEffect);
			}

			// Unity's overloaded null check skips this block if the component was already
			// destroyed. Otherwise the object is detached keeping its world position and destroyed
			// after destroyVisualDelay.
			if (this != null) {
				transform.SetParent (null, true);
				Destroy(gameObject,destroyVisualDelay);
				Destroy(this);
			}
		}
	}
}
