/*
 * Asset grouping the sounds and prefabs that a Leader uses and spawns.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerDetails", menuName = "Player Details")]
public class PlayerDetails : ScriptableObject
{
	public SoundSet		stepSounds;
	public SoundSet		deathSounds;
	public Domino		dominoPrefab;
	public RemovalFeedback	removalFeedbackPrefab;
}
