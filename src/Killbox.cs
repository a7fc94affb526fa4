/*
 * Leaders entering the trigger are eliminated and deactivated rather than destroyed, and any other
 * entering object is destroyed.
 */
using UnityEngine;

public class Killbox : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        var leader = other.gameObject.GetComponent<Leader>();
        if (leader != null)
        {
            leader.Eliminate();
            leader.gameObject.SetActive(false);
        }
        else
        {
            Destroy(other.gameObject);
        }
    }
}
