using UnityEngine;

public class LookAtTransform : MonoBehaviour 
{
    public Transform targetTransform = null;

	// Update is called once per frame
    void Update()
    {
        // Re-aimed every frame so the facing follows a moving target.
        transform.LookAt(targetTransform);
	}
}
