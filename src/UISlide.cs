/*
 * UI image animation with two exits. Animate resets the image to initial, follows a path from
 * enter to glide over the given duration, then drifts to exit and hides. Drop instead throws the
 * image upward and lets it fall off screen. Starting either one stops the running animation, so
 * only one coroutine moves the image at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UISlide : MonoBehaviour
{
	public Vector3	initial;
	public Vector3	enter;
	public Vector3	glide;
	public Vector3	exit;

	public Image	image;

	Coroutine	_animation;

	void Start()
	{
		gameObject.SetActive(false);
		image = GetComponent<Image>();
	}

	public void Animate(float duration)
	{
		transform.localPosition = initial;
		gameObject.SetActive(true);
		if (_animation != null)
		{
			StopCoroutine(_animation);
		}
		_animation = StartCoroutine(Gliding(duration));
	}

	public void Drop()
	{
		// Dropping a hidden slide does nothing.
		if (!gameObject.activeSelf) return;

		if (_animation != null)
		{
			StopCoroutine(_animation);
		}
		_animation = StartCoroutine(Falling());
	}

	IEnumerator Gliding(float duration)
	{
		float progress = 0;
		float step = 1 / duration;

		// Follow starts halfway between enter and the current position. Because position chases
		// follow and follow chases the path, the movement lags and smooths out.
		var follow = Vector3.Lerp(enter, transform.localPosition, 0.5f);

		while (progress < 1)
		{
			progress += Time.deltaTime * step;
			var position = Vector3.Lerp(enter, glide, progress);
			follow += (position - follow) * 0.1f;
			transform.localPosition += (follow - transform.localPosition) * 0.1f;
			yield return null;
		}

		// Drifts until within 1 unit of exit, since the squared distance is compared with 1.
		while ((transform.localPosition - exit).sqrMagnitude > 1)
		{
			follow += (exit - follow) * 0.1f;
			transform.localPosition += (follow - transform.localPosition) * 0.03f;
			yield return null;
		}
		
		_animation = null;
		gameObject.SetActive(false);
	}

	IEnumerator Falling()
	{
		// The image starts moving up at 700 units/s, gravity of 3000 pulls it down, and it hides
		// once below −800.
		float fallSpeed = -700;
		while (transform.localPosition.y > -800)
		{
			fallSpeed += Time.deltaTime * 3000;
			transform.localPosition += Vector3.down * fallSpeed * Time.deltaTime;
			yield return null;
		}

		_animation = null;
		gameObject.SetActive(false);
	}
}
