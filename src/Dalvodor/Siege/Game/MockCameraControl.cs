/*
 * Moves the camera along world Z toward a hidden chase target. Dragging with the left mouse button
 * moves the target by the vertical viewport drag times sensZ; otherwise the scroll wheel moves it.
 * The target is kept between minZClamp and maxZClamp, and the camera eases toward it each frame at
 * lerpSpeed.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
public class MockCameraControl : BaseCameraControl
{
	public float ScrollSpeed = 200f;
	public float lerpSpeed = 10f;
	public float sensZ = 0.005f;
	public float minZClamp = -45f;
	public float maxZClamp = 45f;

	const int mbutton = 0;

	Vector3 dragOrigin;
	Transform chaseObject;
	Vector3 lastMousePos;
	
	void Awake()
	{
		chaseObject = new GameObject().transform;
		chaseObject.name = "Camera Chase Target";
		chaseObject.transform.position = this.transform.position;
	}


	void Update ()
	{

		Vector3 zoom = Vector3.zero;

		// The press frame only records the start point, so the first drag step has no jump.
		if (Input.GetMouseButtonDown(mbutton)) {
			lastMousePos = Camera.main.ScreenToViewportPoint (Input.mousePosition);
			return;
		} 
		else if (Input.GetMouseButton (mbutton)) {
			Vector3 nowMousePos = Camera.main.ScreenToViewportPoint (Input.mousePosition);

			float deltaMouseY = nowMousePos.y - lastMousePos.y;
			zoom.z = deltaMouseY * sensZ; 

			lastMousePos = nowMousePos;

			chaseObject.Translate(zoom, Space.World);



		} 
		else {
			zoom.z += Input.mouseScrollDelta.y * Time.deltaTime * ScrollSpeed;
			// Caps one frame's scroll movement at ±60 units.
			zoom.z = Mathf.Min(60, Mathf.Max (-60, zoom.z));
			chaseObject.Translate(zoom, Space.World);
		}
		
		// Clamp values so we don't go out of bounds
		if (chaseObject.transform.position.z > maxZClamp) {
			chaseObject.transform.position = new Vector3 (chaseObject.transform.position.x, chaseObject.transform.position.y, maxZClamp);
		}

		if (chaseObject.transform.position.z < minZClamp) {
			chaseObject.transform.position = new Vector3 (chaseObject.transform.position.x, chaseObject.transform.position.y, minZClamp);
		}


		// The step fraction is lerpSpeed × deltaTime: at 10 and 60 fps the camera closes about a
		// sixth of the gap each frame.
		transform.position = Vector3.Lerp(transform.position, chaseObject.position, lerpSpeed * Time.deltaTime);
	}
	
	public override void AssignPlayerIndex(int playerIndex)
	{
		// Player 1 views the board rotated 180°, so scrolling is reversed; only ScrollSpeed
		// changes, and a second call for player 1 flips it back.
		if(playerIndex == 1)
		{
			transform.rotation = Quaternion.Euler(new Vector3(90, 0, 180));
			ScrollSpeed = -ScrollSpeed;
		}
	}
}
}
