/*
 * Offsets the camera's local position and Euler angles from the pose captured in Awake by per-axis
 * sine waves scaled by the square of a trauma value. Tremble and Shake raise the trauma, and
 * Update lowers it linearly over time; instance points to the last one awakened.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;
    private Vector3 _originalPosition;
    private Vector3 _originalRotation;
    public Transform zoomInto;

    private float _trauma;
    public float decaySpeed = 2.0f;
    public Vector3 translationMagnitude = new Vector3(0.01f, 0.01f, 0.0f);
    public Vector3 translationFrequency = new Vector3(10.0f, 11.0f, 13.0f);
    public Vector3 rotationMagnitude = new Vector3(0.0f, 0.0f, 0.1f);
    public Vector3 rotationFrequency = new Vector3(10.0f, 11.0f, 13.0f);

    public void Tremble(float intensity)
    {
        // Raises trauma to at least intensity without stacking, so repeated Tremble(0.3) calls
        // leave it at 0.3.
        _trauma = Mathf.Clamp01(Mathf.Max(_trauma, intensity));
    }

    public void Shake(float intensity)
    {
        _trauma = Mathf.Clamp01(_trauma + intensity);
    }

    void Awake()
    {
        instance = this;
        _originalPosition = transform.localPosition;
        _originalRotation = transform.localEulerAngles;
    }

    void Update()
    {
        // Squaring softens small trauma: 0.5 gives a quarter of the full magnitude.
        var trauma2 = _trauma * _trauma;
        var time = translationFrequency * Time.time * Mathf.PI * 2.0f;
        var t = new Vector3(Mathf.Sin(time.x), Mathf.Sin(time.y), Mathf.Sin(time.z));
        transform.localPosition = _originalPosition + Vector3.Scale(t, translationMagnitude) * trauma2;
        time = rotationFrequency * Time.time * Mathf.PI * 2.0f;
        var r = new Vector3(Mathf.Sin(time.x), Mathf.Sin(time.y), Mathf.Sin(time.z));
        transform.localEulerAngles = _originalRotation + Vector3.Scale(r, rotationMagnitude) * trauma2;

        // At decaySpeed 2, a trauma of 1 reaches 0 after half a second.
        _trauma = Mathf.Max(_trauma - decaySpeed * Time.deltaTime, 0.0f);
    }
}
