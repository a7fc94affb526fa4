/*
 * A physics-driven player avatar that steers relative to the main camera, jumps, and drops a trail
 * of dominoes behind it. FixedUpdate drops a domino each time the avatar is more than 1.5 spacings
 * from the last drop. Once landed, it also pushes horizontal velocity toward the camera-relative
 * stick direction and applies torque toward a facing. Dominoes live in a 32-slot ring buffer, and
 * the oldest is destroyed once the count passes maxTrailCount. Being hit by its own falling front
 * domino, or touching another playing avatar when no domino has been dropped for over a second,
 * stuns it, and a stun that ends tipped over eliminates it. Update drives the walking bob, lean,
 * footsteps and a scared face from topple reports.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody))]
public class Leader : MonoBehaviour
{
	/// <summary>
	/// Eliminated is terminal, because SetState refuses any change once it is reached.
	/// </summary>
	public enum AvatarState { playing, stunned, eliminated }

	public Player			player;
	public float			movementSpeed = 10;
	public float			maxAcceleration = 500;
	public float			jumpSpeed = 10;
	/// <summary>
	/// SpawnTrailDomino despawns the oldest dominoes until the live count is at most this value.
	/// </summary>
	public int				maxTrailCount;
	/// <summary>
	/// Distance between consecutive dropped dominoes.
	/// </summary>
	public float			spacing = 1;
	/// <summary>
	/// Gain turning the angle error in degrees into angular acceleration; _rotationControl eases
	/// toward it.
	/// </summary>
	public float			rotationStiffness = 0.1f;
	/// <summary>
	/// Fraction of angular velocity removed every physics step before new torque is added.
	/// </summary>
	public float			rotationDampening = 0.5f;

	Rigidbody	_body;

	const int		TRAIL_BUFFER_MAX = 32;
	/// <summary>
	/// Static, so every leader's dominoes share one parent object.
	/// </summary>
	static Transform	_trailFolder;
	Domino[]	_trailBuffer;
	Domino		_trailFront;
	/// <summary>
	/// Slot of the oldest live domino; live slots run from here for _trailCount entries, modulo 32.
	/// </summary>
	int			_trailEndIndex;
	int			_trailCount;

	/// <summary>
	/// Horizontal distance to the next drop is measured from here.
	/// </summary>
	Vector3		_lastDropPosition;
	/// <summary>
	/// Refreshed by each drop and by Unzombie; contact with another leader can stun only after a
	/// second without either.
	/// </summary>
	float		_lastDropTime;
	
	AvatarState		_state;

	[HideInInspector]
	public Material	trailBackMaterial;
	[HideInInspector]
	public Material	trailFrontMaterial;

	Transform	_visual;
	/// <summary>
	/// Smoothed stick magnitude; it is halved every physics step while stunned, eliminated or
	/// airborne.
	/// </summary>
	float		_movementAmplitude;
	AudioSource	_audio;

	public PlayerDetails	details;

	bool	_hasPlayedDeath;
	bool	_hasLanded;

	float	_lastToppleTime;
	int		_topplesInARow;
	int		_worrisomeIndex;
	/// <summary>
	/// Walk-cycle phase in radians, wrapped back below 2π.
	/// </summary>
	float	_phase = 0;
	bool	_isScared;

	float	_eliminationTime;

	public Renderer face;
	Material	_faceMaterial;
	/// <summary>
	/// Torque gain in use; jumps and stuns set it to 0, and TorqueToward eases it back to
	/// rotationStiffness.
	/// </summary>
	float	_rotationControl;
	float	_stunTimer;

	/// <summary>
	/// Does nothing until some leader's Start has created the shared folder.
	/// </summary>
	public static void DestroyAllTrails()
	{
		if (_trailFolder == null) return;

		foreach (Transform child in _trailFolder)
		{
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Appends to the caller's list, and needs a leader's Start to have created _trailFolder first.
	/// </summary>
	public static void GetTrailBodies(List<Rigidbody> bodies)
	{
		foreach (Transform child in _trailFolder)
		{
			bodies.Add(child.GetComponent<Rigidbody>());
		}
	}

	/// <summary>
	/// A stunned avatar still counts as playing.
	/// </summary>
	public bool isPlaying { get { return _state != AvatarState.eliminated; } }
	
	/// <summary>
	/// Returns false, leaving the state unchanged, once the avatar is eliminated.
	/// </summary>
	bool SetState(AvatarState state)
	{
		if (_state == AvatarState.eliminated)
		{
			return false;
		}

		_state = state;
		return true;
	}

	public float GetEliminationTime()
	{
		// While the avatar is still in, this returns the current time, so elapsed-time
		// measurements run up to now.
		return _state == AvatarState.eliminated ? _eliminationTime : Time.time;
	}

	void Start()
	{
		if (_trailFolder == null)
		{
			_trailFolder = new GameObject("[Trails]").transform;
		}

		_visual = transform.Find("Visual");
		_body = GetComponent<Rigidbody>();
		_audio = GetComponent<AudioSource>();
		_trailBuffer = new Domino[TRAIL_BUFFER_MAX];
		_lastDropPosition = transform.position;

		var color = player.color;
		// Change color of all parts.
		foreach (var part in GetComponentsInChildren<Renderer>())
		{
			// Results are cached per source material and colour, so leaders with the same colour
			// share materials.
			part.sharedMaterial = MaterialManager.GetMaterialWithColour(part.sharedMaterial, color);
		}

		_faceMaterial = face.sharedMaterial;

		// Starting scared makes Update reset the face and topple counters once a second has passed
		// since the last topple.
		_isScared = true;
		trailFrontMaterial = MaterialManager.GetMaterialWithColour(details.dominoPrefab.face.sharedMaterial, color);
		trailBackMaterial = MaterialManager.GetMaterialWithColour(details.dominoPrefab.back.sharedMaterial, color);
		_lastDropTime = Time.time;
		_rotationControl = rotationStiffness;
		// Spawns this leader's feedback indicator and links it back here.
		Instantiate(details.removalFeedbackPrefab).leader = this;
	}

	void FixedUpdate()
	{
		if (_state != AvatarState.playing)
		{
			_movementAmplitude *= 0.5f;
			return;
		}

		var travelled = transform.position - _lastDropPosition;
		travelled.y = 0;
		var distance = travelled.magnitude;
		// Example: with spacing 1 and the avatar 1.6 units from the last drop, the domino goes 1
		// unit along the travelled direction, so gaps stay even while drops lag behind the avatar.
		if (distance > spacing * 1.5f)
		{
			var orientation = Quaternion.LookRotation(travelled);
			var dropPosition = _lastDropPosition + travelled * spacing / distance;
			// Spawn height follows the avatar; SpawnTrailDomino lifts it another 0.3.
			dropPosition.y = transform.position.y;
			SpawnTrailDomino(dropPosition, orientation);
			_lastDropPosition = dropPosition;
		}

		// While airborne there is no steering, jumping or turning.
		if (!_hasLanded)
		{
			if (_body.velocity.y < 0)
			{
				_body.AddForce(Vector3.down * 30, ForceMode.Acceleration); // Fastfall! :3
			}
			_movementAmplitude *= 0.5f;
			return;
		}

		// Movement.
		var movementSpace = GetMovementSpace();

		// Compute modified direction.
		var targetDirection = new Vector3(player.input.direction.x, 0, player.input.direction.y);
		// Eases 10% of the way each step: from 0 toward 1 it goes 0.1, then 0.19, then 0.271.
		_movementAmplitude += (player.input.stickMagnitude - _movementAmplitude) * 0.1f;
		// Rotates stick input into the camera's level heading, so pushing the stick up moves the
		// avatar away from the camera.
		targetDirection = movementSpace * targetDirection;
		targetDirection *= movementSpeed;
		AccelerateToward(targetDirection);

		// Jump.
		if (player.input.GetButtonState(InputManager.ButtonID.Action, InputManager.ButtonState.downSinceLastFixedUpdate))
		{
			_audio.PlayOneShot(details.stepSounds.clips.Random(), 0.1f);
			// Clearing _hasLanded stops steering until a collision counts as a landing again.
			_hasLanded = false;
			_body.angularVelocity = Vector3.zero;
			_rotationControl = 0;
			_body.AddForce(Vector3.up * jumpSpeed, ForceMode.VelocityChange);
		}

		if (player.input.stickMagnitude > 0)
		{
			GameStateManager.instance.ReportActivity();
			// Faces the direction of movement.
			TorqueToward(Quaternion.LookRotation(targetDirection));
		}
		else
		{
			// With no input, the avatar keeps its heading but is levelled out.
			TorqueToward(GetFlattenedRotation(transform.forward));
		}
	}

	/// <summary>
	/// Acts like a damped spring: it first removes part of the angular velocity, then adds torque
	/// along the axis of the remaining rotation, scaled by the angle.
	/// </summary>
	void TorqueToward(Quaternion target)
	{
		// Smoothly approach the stiffness.
		_rotationControl += (rotationStiffness - _rotationControl) * 0.1f;

		var difference = target * Quaternion.Inverse(transform.rotation);
		Vector3 axis;
		float degrees;
		difference.ToAngleAxis(out degrees, out axis);
		// ToAngleAxis gives 0–360 degrees; mapping to −180–180 turns 270° into −90°, so the avatar
		// turns the short way.
		if (degrees > 180)
		{
			degrees -= 360;
		}

		_body.angularVelocity *= 1 - rotationDampening;
		var torque = axis * degrees * _rotationControl;
		if (torque.sqrMagnitude > 0)
		{
			_body.AddTorque(torque, ForceMode.Acceleration);
		}
	}

	/// <summary>
	/// Counts topples that come within 0.5 s of the previous one and are at or past
	/// _worrisomeIndex. Example: indices 5 then 6 set the count to 1 then 2 and the index to 7, so
	/// a later topple at 3 doesn't count. Index 31 wraps the index to 0.
	/// </summary>
	public void ReportTopple(Domino toppler)
	{
		if (Time.time - _lastToppleTime < 0.5f)
		{
			if (toppler.index >= _worrisomeIndex)
			{
				_topplesInARow += 1;
				_worrisomeIndex = (toppler.index + 1) % TRAIL_BUFFER_MAX;
			}
		}

		_lastToppleTime = Time.time;
	}

	void Update()
	{
		var prePhase = _phase;
		// Cycle rate is 2 + 2·amplitude per second, so at amplitude 1 it runs 4 cycles a second.
		_phase += Time.deltaTime * (2 + 2 * _movementAmplitude) * 2 * Mathf.PI;

		// Play footstep audio.
		bool wantsToPlayAudio = false;
		// Two footsteps per cycle, one at π and one at the wrap past 2π.
		if(prePhase < Mathf.PI && _phase >= Mathf.PI)
		{
			wantsToPlayAudio = true;
		}
		else if (_phase > 2 * Mathf.PI)
		{
			wantsToPlayAudio = true;
			_phase -= 2 * Mathf.PI;
		}

		var bounce = Mathf.Cos(_phase);
		if (_movementAmplitude > 0.05f && wantsToPlayAudio)
		{
			// Volume is amplitude² × 0.1, so amplitude 0.5 gives 0.025.
			float volume = _movementAmplitude*_movementAmplitude * 0.1f;
			_audio.PlayOneShot(details.stepSounds.clips.Random(), volume);
		}

		var leanAmplitude = Mathf.Sqrt(_movementAmplitude);
		// Bounce.
		_visual.localPosition = _movementAmplitude * Mathf.Abs(bounce) * Vector3.up * 0.4f;
		// Lean into turn.
		_visual.localEulerAngles = new Vector3(0, -4 * bounce * _movementAmplitude, 5 * bounce * leanAmplitude);

		// Once a second passes without topples, the face returns to normal and the counters reset;
		// −1 lets any index count again.
		if (_isScared && Time.time - _lastToppleTime > 1)
		{
			_faceMaterial.SetTextureOffset("_MainTex", Vector2.zero);
			_isScared = false;
			_topplesInARow = 0;
			_worrisomeIndex = -1;
		}
		else if (!_isScared && _topplesInARow > 3)
		{
			_faceMaterial.SetTextureOffset("_MainTex", Vector2.right * 0.5f);
			_isScared = true;
		}

		// Falling below ground counts as airborne, which stops steering and enables the fast fall.
		if (transform.position.y < -0.1f)
		{
			_hasLanded = false;
		}
	}

	/// <summary>
	/// Runs once. Disabling the component stops Update and FixedUpdate, and makes OnCollisionEnter
	/// return early.
	/// </summary>
	public void Eliminate()
	{
		if (_hasPlayedDeath)
		{
			return;
		}
		
		// Recorded before the state change, so GetEliminationTime freezes at this moment.
		_eliminationTime = Time.time;
		SetState(AvatarState.eliminated);
		GameStateManager.instance.ReportElimination(this);
		_hasPlayedDeath = true;
		enabled = false;
		CameraShake.instance.Shake(1);
		_audio.PlayOneShot(details.deathSounds.clips.Random());
	}

	public void Unzombie()
	{
		_lastDropTime = Time.time;
	}

	void OnCollisionEnter(Collision collision)
	{
		if (!enabled)
		{
			return;
		}
		
		var rigidbody = collision.rigidbody;
		var dominoScript = collision.gameObject.GetComponent<Domino>();
	
		if (!_hasLanded)
		{
			// Only static geometry or a fallen domino counts as a landing; upright or falling
			// dominoes don't.
			if (rigidbody == null || (dominoScript != null && dominoScript.state == Domino.DominoState.fallen))
			{
				_hasLanded = true;
				_audio.PlayOneShot(details.stepSounds.clips.Random(), 0.1f);
			}
		}

		// If too much time has passed, do not check collisions.
		if (Time.time - _lastDropTime > 1 && rigidbody != null)
		{
			var leaderScript = collision.gameObject.GetComponent<Leader>();
			if (leaderScript != null && leaderScript.isPlaying)
			{
				Stun();
				return;
			}
		}

		// Otherwise the avatar is stunned only by its own newest domino while it is falling, and
		// only if this avatar didn't topple it.
		if (_trailFront == null || _trailFront.body != rigidbody ||
			_trailFront.state != Domino.DominoState.falling ||
			_trailFront.toppledBy == gameObject)
		{
			return;
		}
		Stun();
	}

	public Domino GetTrailFront()
	{
		return _trailFront;
	}

	/// <summary>
	/// Repeated hits while stunned reset the timer to 0.5 s without starting a second coroutine.
	/// </summary>
	void Stun()
	{
		if (_state == AvatarState.eliminated)
		{
			return;
		}
		_stunTimer = 0.5f;
		if (_state != AvatarState.stunned)
		{
			_rotationControl = 0;
			transform.Find("Pusher").gameObject.SetActive(false);
			StartCoroutine(StunnedState());
		}
	}

	/// <summary>
	/// Waits while the timer runs and the avatar stays upright (up.y above 0.7). Example: if the
	/// timer runs out with up.y at 0.75, the avatar is still eliminated, because the check below
	/// uses 0.8.
	/// </summary>
	System.Collections.IEnumerator StunnedState()
	{
		SetState(AvatarState.stunned);
		while (_stunTimer > 0 && transform.up.y > 0.7f)
		{
			yield return null;
			_stunTimer -= Time.deltaTime;
		}

		if (transform.up.y < 0.8f)
		{
			Eliminate();
			yield break;
		}

		// If the avatar was eliminated meanwhile, SetState fails and the Pusher stays off.
		if(SetState(AvatarState.playing))
		{
			transform.Find("Pusher").gameObject.SetActive(true);
		}
	}

	void SpawnTrailDomino(Vector3 spawnPosition, Quaternion orientation)
	{
		_lastDropTime = Time.time;

		spawnPosition.y += 0.3f;
		var domino = Instantiate(details.dominoPrefab, spawnPosition, orientation);
		domino.transform.parent = _trailFolder;

		// Slot just after the newest: with the end at 30 and 3 live, the slot is (30+3)%32 = 1.
		int index = (_trailEndIndex + _trailCount) % TRAIL_BUFFER_MAX;
		_trailCount += 1;
		_trailFront = domino;
		domino.index = index;
		domino.leader = this;
		// Spawned raised and moving upward at 5 units/s, so it pops up before settling.
		domino.body.velocity = Vector3.up * 5;

		while (_trailCount > maxTrailCount)
		{
			DespawnTrailDomino();
		}
		// Stored after the oldest goes, since with a full buffer both share a slot.
		_trailBuffer[index] = domino;
	}

	/// <summary>
	/// The slot may be empty; the end index still advances by one modulo 32.
	/// </summary>
	void DespawnTrailDomino()
	{
		if (_trailBuffer[_trailEndIndex] != null)
		{
			Destroy(_trailBuffer[_trailEndIndex].gameObject);
		}
		_trailEndIndex = (_trailEndIndex + 1) % TRAIL_BUFFER_MAX;
		_trailCount -= 1;
	}

	/// <summary>
	/// Only the horizontal change is capped, leaving gravity and jumps alone; with maxAcceleration
	/// 500 and a 0.02 s step, the cap is 10 units/s per step.
	/// </summary>
	void AccelerateToward(Vector3 targetVelocity)
	{
		var delta = targetVelocity - _body.velocity;
		delta.y = 0;
		float targetAccelMag = delta.magnitude;
		float maxAccelMag = maxAcceleration * Time.fixedDeltaTime;
		if (targetAccelMag > maxAccelMag)
		{
			delta *= maxAccelMag / targetAccelMag;
		}

		_body.AddForce(delta, ForceMode.VelocityChange);
	}

	Quaternion GetMovementSpace()
	{
		return GetFlattenedRotation(Camera.main.transform.forward);
	}

	Vector3 GetMovementForward()
	{
		var pos = transform.position * 0.5f;
		var camera = Camera.main;
		var pos2d = camera.WorldToScreenPoint(pos);
		var ray = camera.ScreenPointToRay(pos2d + Vector3.up);
		pos2d = ray.origin + ray.direction * (pos.y - ray.origin.y) / ray.direction.y;
		pos2d -= pos;
		pos2d.y = 0;
		return pos2d.normalized;
	}

	Vector3 GetMovementRight()
	{
		var right = Camera.main.transform.right;
		right.y = 0;
		return right.normalized;
	}

	/// <summary>
	/// Returns a level rotation whose up is world up and whose forward is the horizontal part of
	/// forward.
	/// </summary>
	Quaternion GetFlattenedRotation(Vector3 forward)
	{
		return Quaternion.LookRotation(Vector3.up, -forward) * Quaternion.AngleAxis(90, Vector3.right);
	}
}
