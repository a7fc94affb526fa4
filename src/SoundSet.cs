/*
 * Asset holding audio clips; PlayRandomAt plays one chosen at random at a world position.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewSoundSet", menuName = "Sound Set")]
public class SoundSet : ScriptableObject
{
	public AudioClip[]	clips;

	public void PlayRandomAt(Vector3 position, float volume = 1)
	{
		AudioSource.PlayClipAtPoint(clips.Random(), position, volume);
	}
}
