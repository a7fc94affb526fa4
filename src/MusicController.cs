/*
 * Layered music in which every layer plays its own intro, then its loop scheduled to start after
 * the first intro's length. Only layer 0 starts audible. Each frame, volumes move toward their
 * targets, and every 60 s the other layers resync to layer 0's sample position.
 */
using System.Collections;
using UnityEngine;

public class MusicController : MonoBehaviour
{
	public AudioSource[]	layers;
	public AudioClip[]		intros;
	float[]					_targetVolume;
	float	_fadeSpeed = 1;
	public float	masterVolume;

	void Awake()
	{
		// Intros are indexed per layer, so there must be at least as many intros as layers.
		float offset = intros[0].length;
		_targetVolume = new float[layers.Length];
		_targetVolume[0] = 1;
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].PlayOneShot(intros[i]);
			layers[i].PlayScheduled(AudioSettings.dspTime + offset);
			layers[i].volume = _targetVolume[i] * masterVolume;
		}

		StartCoroutine(FixupSynch());
	}

	public void FadeLayer(int layer, float targetVolume, float fadeSpeed = 1)
	{
		_targetVolume[layer] = targetVolume;
		// A single fade speed is shared by all layers.
		_fadeSpeed = fadeSpeed;
	}

	void Update()
	{
		for (int i = 0; i < layers.Length; i++)
		{
			// Volume rises at most 0.02·fadeSpeed per frame and falls at most 0.005·fadeSpeed, so
			// fading 1 to 0 at speed 1 takes 200 frames.
			layers[i].volume += Mathf.Clamp(_targetVolume[i] * masterVolume - layers[i].volume,
				-0.005f * _fadeSpeed, 0.02f * _fadeSpeed);
		}
	}

	IEnumerator FixupSynch()
	{
		while (true)
		{
			yield return new WaitForSeconds(60);
			for (int i = 1; i < layers.Length; i++)
			{
				layers[i].timeSamples = layers[0].timeSamples;
			}
		}
	}
}
