/*
 * Makes a rigidbody domino play sounds on impact. When it is struck high enough while standing, a
 * coroutine pushes it over until it lies mostly flat and then reports the topple to its leader.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Domino : MonoBehaviour
{
    public enum DominoState
    {
        standing,
        falling,
        fallen,
    }
    public SoundSet sounds;
    [System.NonSerialized] public Rigidbody body;
    [System.NonSerialized] public int index;
    private Leader _leader;
    /// <summary>
    /// Setting the leader also swaps both renderers to that leader's trail materials, so face and
    /// back must be assigned first.
    /// </summary>
    public Leader leader
    {
        get { return _leader; }
        set
        {
            _leader = value;
            face.sharedMaterial = _leader.trailFrontMaterial;
            back.sharedMaterial = _leader.trailBackMaterial;
        }
    }
    public DominoState state;
    public Renderer face;
    public Renderer back;
    private bool _hasToppled;
    private float _spawnTime;

    void Awake()
    {
        body = GetComponent<Rigidbody>();
        _spawnTime = Time.time;
    }

    void OnCollisionEnter(Collision collision)
    {
        var otherBody = collision.rigidbody;
        if (otherBody == null)
        {
            sounds.PlayRandomAt(body.worldCenterOfMass, 1.0f);
            return;
        }
        else
        {
            var otherDomino = collision.rigidbody.GetComponent<Domino>();
            // Both dominoes receive this callback for the same contact, and comparing instance IDs
            // lets only the one with the smaller ID play the sound.
            if (otherDomino == null || otherDomino.gameObject.GetInstanceID() > gameObject.GetInstanceID())
            {
                sounds.PlayRandomAt(body.worldCenterOfMass, 5.0f);
            }
        }
        // A standing domino that leader.GetTrailFront() returns is not toppled by its own leader's
        // touch; the hit only records the leader in toppledBy.
        if (otherBody.gameObject == leader.gameObject && leader.GetTrailFront() == this && state == DominoState.standing)
        {
            toppleIgnored = true;
            toppledBy = leader.gameObject;
            return;
        }
        
        // Only the first contact point is checked: with the pivot at y 0, a hit at y 0.05 is
        // ignored and one at 0.5 can topple it.
        if (collision.contacts[0].point.y < transform.position.y + 0.1f)
        {
            // Only up high
            toppleIgnored = true;
            return;
        }
        
        if (state == DominoState.standing)
        {
            StartCoroutine(Topple(otherBody.gameObject));
        }
    }

    private bool toppleIgnored;
    public GameObject toppledBy;
    IEnumerator Topple(GameObject toppler)
    {
        if (toppledBy == null)
        {
            toppledBy = toppler;
        }
        state = DominoState.falling;
        _hasToppled = true;

        // Each physics step pushes along whichever of forward or its negation points down, plus a
        // strong downward pull, at a point two units up the local axis. For example, forward (0,
        // 0.2, 0.98) gives a force of (0, -8.4, -1.96). The loop stops once up.y is 0.5 or less,
        // about 60 degrees from upright.
        while (transform.up.y > 0.5f)
        {
            var push = (transform.forward.y > 0.0f ? -1.0f : 1.0f) * transform.forward;
            push.y -= 4.0f;
            body.AddForceAtPosition(push * 2.0f, transform.TransformPoint(Vector3.up * 2.0f));
            yield return new WaitForFixedUpdate();
        }
        state = DominoState.fallen;
        if (leader != null)
        {
            _leader.ReportTopple(this);
        }
    }

    IEnumerator FadeOut(float duration)
    {
        var increment = 1.0f / duration;
        var t = 0.0f;
        while (t < 1.0f)
        {
            yield return null;
            t += Time.deltaTime * increment;
        }
    }
}
