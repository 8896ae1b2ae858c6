using UnityEngine;

// Keeps the sky centred over the camera, so the horizon never comes closer. Height is kept.
public class Horizon : MonoBehaviour
{
    void Update()
    {
        UnityEngine.Camera cam = UnityEngine.Camera.main;
        if (cam != null)
        {
            Vector3 p = cam.transform.position;
            transform.position = new Vector3(p.x, transform.position.y, p.z);
        }
    }
}
