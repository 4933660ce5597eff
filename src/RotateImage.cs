using UnityEngine;

public class RotateImage : MonoBehaviour {
    public RectTransform ImageToRotate;
    public float speed = 5f;
    private float zRotation = 360f;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Wraps before the angle goes below speed, keeping it within (0, 360]. speed is degrees
        // per frame, so the spin rate depends on frame rate.
        if (zRotation <= speed) {
            zRotation = 360f;
        }
        zRotation -= speed;
        ImageToRotate.rotation = Quaternion.Euler(0, 0, zRotation);
	}
}
