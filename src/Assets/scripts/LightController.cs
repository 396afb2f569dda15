using UnityEngine;

/// <summary>
/// Copies the main camera's position and rotation every frame so this object follows the view.
/// </summary>
public class LightController : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        transform.position = Camera.main.transform.position;
        transform.rotation = Camera.main.transform.rotation;
    }
}
