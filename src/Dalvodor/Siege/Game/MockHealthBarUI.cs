/*
 * Singleton parent for unit health bars. CreateHealthBar instantiates the prefab under this
 * transform. UpdateHealthBarPos places a bar at the unit's world position plus an offset chosen by
 * unit type, then maps world (x, y, z) to local (x, z, y) so the ground plane lands on the canvas
 * plane.
 */
using UnityEngine;
using UnityEngine.UI;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
public class MockHealthBarUI : MonoBehaviour
{
	public static MockHealthBarUI instance;
    public Slider healthBarPrefab;
	public Camera referenceCamera;
	public Transform canvasTransform;
    public Vector3 offset;
    public Vector3 offset2;
	public Vector3 offset3;
	public Vector3 offset4;
	public Vector3 titanOffset;
	
	void Awake()
	{
		instance = this;
	}

    public Slider CreateHealthBar()
    {
        Slider hb = Instantiate(healthBarPrefab);
        hb.transform.SetParent(transform, false);
        return hb;
    }

    public void UpdateHealthBarPos(Unit unit, Vector3 unitPosition, Slider healthBar)
    {
        Vector3 projectPos = unitPosition;
		UnitId unitId = (UnitId)unit.unitStatsModifier.unitStats.unitId;
		
		// Castle offsets depend on facing, with Rotation 180000 meaning 180° in thousandths of a
		// degree, and on whether Camera.main exists.
		if ((UnitId)unit.unitStatsModifier.unitStats.unitId == UnitId.KingdomCastle)
		{
			if (Camera.main == null)
			{
				if (unit.Rotation == 180000)
				{
					projectPos -= offset;
				}
				else
				{
					projectPos += offset2;
				}
			}
			else
			{
				if (unit.Rotation == 180000)
				{
					projectPos -= offset3;
				}
				else
				{
					projectPos += offset4;
				}
			}
		}
		else if(unitId != UnitId.KingdomTower && unitId != UnitId.AttackTower && unitId != UnitId.ManaTower)
		{
			projectPos += titanOffset;
		}

		healthBar.transform.localPosition = new Vector3(projectPos.x, projectPos.z, projectPos.y);
    }
}
}
