/*
 * Draws a shield sphere that follows the runner while isOn is set. Start builds the sphere and
 * finds the runner, and Update repositions the sphere and shows or hides it every frame.
 */
using UnityEngine;

public class ForceField3Y3 : MonoBehaviour
{
	public Material effect;
	public bool isOn;
	private GameObject sphere;
	private float sphereRadius;
	private Vector3 sphereCenter;
	private GameObject runner;
	private RunnerController runnerController;

	void Start ()
	{
		this.isOn = false;
		// Unity's primitive sphere is 1 unit across, so a scale of 1.8 makes it 1.8 units across.
		this.sphereRadius = 1.8f;
		this.sphereCenter = transform.position;
		this.sphere = GameObject.CreatePrimitive (PrimitiveType.Sphere);
		this.sphere.transform.localScale = new Vector3 (sphereRadius, sphereRadius, sphereRadius);
		this.sphere.transform.position = sphereCenter;
		// The effect sphere neither casts nor receives shadows.
		this.sphere.GetComponent<Renderer> ().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		this.sphere.GetComponent<Renderer> ().receiveShadows = false;
		this.sphere.GetComponent<Renderer> ().material = effect;
		this.runner = GameObject.FindGameObjectWithTag (Constants.Runner_tag);
		this.runnerController = runner.GetComponent<RunnerController> ();
	}

	void Update ()
	{
		if (isOn) {
			if (runnerController.runnerStatus == RunnerStatus.slide) {
				// During a slide the sphere moves back by the heading offset divided by 6 (5 / 6 ≈
				// 0.83 units) at the runner's own height; otherwise it sits 0.8 above the runner.
				this.sphere.transform.position = runner.transform.position - Helper.directionToOffset (runnerController.runnerDirection) / 6;
			} else {
				this.sphere.transform.position = runner.transform.position + Vector3.up * 0.8f;
			}
			this.sphere.SetActive (true);
		} else {
			this.sphere.SetActive (false);
		}
	}
}
