/*
 * Indicator that follows its leader. It shows a zombie marker in zombie state, and otherwise a bar
 * showing how much of a 10-second window since the player's last input is left. It destroys itself
 * once the leader is gone.
 */
using UnityEngine;

public class RemovalFeedback : MonoBehaviour
{
	Material	_barMaterial;

	public Renderer		bar;
	public Renderer		zombieFeedback;
	public Leader		leader;
	public float		remainingFraction = 1;

	static int	_remainingID = -1;

	void Start()
	{
		// renderer.material makes a per-instance copy, which OnDestroy releases.
		_barMaterial = bar.material;
		if (_remainingID < 0)
		{
			_remainingID = Shader.PropertyToID("_Remaining");
		}
		zombieFeedback.enabled = false;
	}

	void LateUpdate()
	{
		if (leader == null)
		{
			Destroy(gameObject);
			return;
		}

		if (leader.player.state == Player.PlayerState.zombie)
		{
			zombieFeedback.enabled = true;
			bar.enabled = false;
		}
		else
		{
			zombieFeedback.enabled = false;
			bar.enabled = true;
			// Example: 4 s between last input and the elimination time (or now) gives 1 − 0.4 =
			// 0.6; 10 s or more gives 0.
			remainingFraction = Mathf.Clamp01(1 - (leader.GetEliminationTime() - leader.player.input.lastActiveTime) / 10);
			_barMaterial.SetFloat(_remainingID, remainingFraction);
		}

		transform.position = leader.transform.position;
	}

	void OnDestroy()
	{
		if (_barMaterial != null)
		{
			Destroy(_barMaterial);
		}
	}
}
