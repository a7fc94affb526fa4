/*
 * Mirrors the main camera through the y = 0 plane every LateUpdate and renders into a texture
 * shown by the reflection surface's material.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ReflectionCamScript : MonoBehaviour
{
    public Renderer reflectionSurface;
    private Camera _camera;
    private Camera _main;
    private Material _reflectionMaterial;
    private RenderTexture _reflectionTarget;

    public float toNear;
    public Vector3 nearEdge = new Vector3(0.0f, 0.0f, -35.0f);

    void Start()
    {
        _main = Camera.main;
        _camera = GetComponent<Camera>();
        _camera.fieldOfView = _main.fieldOfView;
        // Uses a width of 1024 with the height taken from the main camera's aspect: at 16:9 the
        // height is 576.
        _reflectionTarget = new RenderTexture(1024, (int)(1024.0f / _main.aspect), 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        _reflectionMaterial = reflectionSurface.material;
        _reflectionMaterial.mainTexture = _reflectionTarget;
        _camera.targetTexture = _reflectionTarget;
    }

    void LateUpdate()
    {
        var t = _main.transform;
        transform.position = Vector3.Scale(t.position, new Vector3(1.0f, -1.0f, 1.0f));
        // Reflecting through y = 0 negates the height, the pitch and the roll.
        transform.eulerAngles = Vector3.Scale(t.eulerAngles, new Vector3(-1.0f, 1.0f, -1.0f));
        // Moves the near plane to nearEdge's distance along the view, with a minimum of 1, so
        // nothing in front of that edge is rendered.
        toNear = Vector3.Dot(nearEdge - transform.position, transform.forward);
        _camera.nearClipPlane = Mathf.Max(toNear, 1.0f);
    }

    void OnDestroy()
    {
        if (_reflectionMaterial != null)
        {
            Destroy(_reflectionMaterial);
            Destroy(_reflectionTarget);
        }
    }
}
