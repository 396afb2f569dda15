/*
 * Moves the camera in two ways. smoothFollow keeps it behind and above a target with damped yaw
 * and height. shakeCamera starts a 0.6 s yaw wobble that Update applies to Camera.main.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	private float shakeStart;
	private int shakeCount;
	private readonly float shakeTimeLast = 0.6f;

	void Start ()
	{
		this.shakeCount = 0;
	}

	void Update ()
	{
		// The counter grows every frame. Inside the shake window only even frames rotate, and the
		// sign alternates: frame 2 gives (1 % 2) = 1 and so -1°, frame 4 gives +1°, so the wobble
		// stays near the starting yaw.
		shakeCount++;
		float timeNow = Time.time;
		if (timeNow - shakeStart <= shakeTimeLast) {
			if (shakeCount % 2 == 0) {
				Camera.main.transform.Rotate (Vector3.up, (shakeCount / 2) % 2 == 0 ? 1 : -1);
			}
		}
	}

	public void shakeCamera ()
	{
		shakeStart = Time.time;
		this.shakeCount = 0;
	}

	public void smoothFollow (Camera camera, Transform target, Vector3 damping, RunnerStatus runnerStatus, float runnerTime)
	{
		float initDist = 10;
		float height = 5;
		float growStart = 1;//second
		float distance = initDist;
		float heightDamping = 2;
		float rotationDamping = 6;
		if (!target) {
			return;
		}
		// A zero damping.x keeps the defaults. Otherwise damping supplies the two rates and
		// growStart, and the distance starts at the current horizontal gap and eases toward 10.
		// Lerp clamps t to 0..1, so before runnerTime 1.5 the gap is kept, and with growStart 0.5
		// it reaches 10 at runnerTime 3.5.
		if (damping.x != 0) {
			heightDamping = damping.x;
			rotationDamping = damping.y;
			growStart = damping.z;
			distance = (new Vector2 (camera.transform.position.x, camera.transform.position.z) - new Vector2 (target.transform.position.x, target.transform.position.z)).magnitude;
			distance = Mathf.Lerp (distance, initDist, growStart * (runnerTime - 1.5f));
		}

		// While sliding the camera aims lower, 2 above the target instead of 5.
		if (runnerStatus == RunnerStatus.slide) {
			height = 2;
		}
		//get y target
		float wantedAngle = target.eulerAngles.y;
		float wantedHeight = target.position.y + height;
		float currentAngle = camera.transform.eulerAngles.y;
		float currentHeight = camera.transform.position.y;
		// Damp the rotation around the y-axis
		currentAngle = Mathf.LerpAngle (currentAngle, wantedAngle, rotationDamping * Time.deltaTime);
		currentHeight = Mathf.Lerp (currentHeight, wantedHeight, heightDamping * Time.deltaTime);
		Quaternion currentRotation = Quaternion.Euler (0, currentAngle, 0);
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		camera.transform.position = target.position;
		// Rotating forward by the damped yaw and subtracting it puts the camera distance units
		// behind the target's heading.
		camera.transform.position -= currentRotation * Vector3.forward * distance;
		// Set the height of the camera
		camera.transform.position = new Vector3 (camera.transform.position.x, currentHeight, camera.transform.position.z);
		// Always look at the target
		camera.transform.LookAt (target);
	}
}
