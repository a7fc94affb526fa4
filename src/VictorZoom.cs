/*
 * Eases the camera toward a point offset from zoomTarget and turns it to face the target, then
 * eases back to the starting pose when the target is null. The depth-of-field focal length follows
 * the distance to the target.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class VictorZoom : MonoBehaviour
{
    public Transform zoomTarget;

    private Vector3 _originalPosition;
    private Vector3 _targetPosition;

    private DepthOfField _dof;
    private Quaternion _originalOrientation;
    void Start()
    {
        _originalPosition = transform.position;
        _originalOrientation = transform.rotation;
        _targetPosition = _originalPosition;
        _dof = GetComponentInChildren<DepthOfField>();
    }

    void Update()
    {
        var target = Vector3.zero;
        if (zoomTarget == null)
        {
            _targetPosition += (_originalPosition - _targetPosition) * 0.05f;
        }
        else
        {
            // The offset is the starting position scaled per axis: a start of (0, 10, -20) gives
            // the target plus (0, 3, -14).
            var currentTarget = zoomTarget.position + Vector3.Scale(_originalPosition, new Vector3(0.5f, 0.3f, 0.7f));
            _targetPosition += (currentTarget - _targetPosition) * 0.05f;
            target = zoomTarget.position;
        }
        target -= transform.position;
        transform.rotation = Quaternion.Lerp(transform.rotation, (zoomTarget == null) ? _originalOrientation : Quaternion.LookRotation(target), 0.05f);
        // Easing happens in two stages, 5% then 10% of the gap per frame, so the speed depends on
        // frame rate.
        transform.position += (_targetPosition - transform.position) * 0.1f;
        _dof.focalLength += (target.magnitude - _dof.focalLength) * 0.1f;
    }
}
