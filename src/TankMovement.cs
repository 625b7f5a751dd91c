/*
 * Drives a networked tank's hull, turret and engine sound from two input values, movement and
 * turn. These are set through the public setters or, for server-side AI, by path following in each
 * physics step. On the server with AI movement on, FixedUpdate advances along the Path, steers
 * toward a lookahead point through MoveToTarget and RotateTo, then applies force and rotation.
 * Other non-local copies only aim the turret, and the local player also moves and plays engine
 * audio. RotateTo stores the remaining angle in m_TurnBound, which caps each Turn step so the hull
 * stops at the wanted heading. Speed, hull turn rate and turret speed come from the TankSetup
 * description.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class TankMovement : NetworkBehaviour {
	public int m_PlayerNumber = 1;         // Used to identify the player.
	public float m_Speed = 10f;            // How fast the tank moves forward and back.
	public AudioSource m_MovementAudio;    // Reference to the audio source used to play engine sounds. 
	public AudioClip m_EngineIdling;       // Audio to play when the tank isn't moving.
	public AudioClip m_EngineDriving;      // Audio to play when the tank is moving.
	public float m_PitchRange = 0.2f;      // The amount by which the pitch of the engine noises can vary.
	[FormerlySerializedAs("m_LeftDustTrail")]
	public ParticleSystem m_dustTrail;
	public Rigidbody m_Rigidbody;
	private float m_MovementInput;         // The current value of the movement input.
	private float m_TurnInput;             // The current value of the turn input.
	private float m_OriginalPitch;         // The pitch of the audio source at the start of the scene.
	private Animator animator;

	private TankSetup m_Setup;
	private TankAI m_AI;

	/// <summary>
	/// Signed angle in degrees still left to the wanted heading, written by RotateTo and used by
	/// Turn as a clamp; while it is 0, Turn lets only negative steps through.
	/// </summary>
	private float m_TurnBound = 0.0f;
	private float targetAngle;
	/// <summary>
	/// Filled by OnDisable just before freezing the body, and put back by OnEnable.
	/// </summary>
	protected RigidbodyConstraints m_OriginalConstrains;

	const float ARRIVED_DISTANCE = 0.3f;
	private Vector3 targetPosition;

	private bool AIPath = false;
	private Path path;
	private float currentPathDistance;
	private bool isMoving = false;



	private void Awake()
	{
		m_Rigidbody = GetComponent<Rigidbody> ();
		animator = GetComponent<Animator> ();
		m_Setup = GetComponent<TankSetup>();
		m_AI = GetComponent<TankAI> ();
	}



	private void Start()
	{
		// Store the original pitch of the audio source.
		m_OriginalPitch = m_MovementAudio.pitch;

		// Rotation is frozen so physics never tips or spins the body; all turning goes through
		// MoveRotation in Turn.
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
		// A max_speed of 0 marks a stationary unit: position is frozen too, and the body is made
		// kinematic and put to sleep.
		if (m_Setup.desc.max_speed == 0f) {
			m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
			m_Rigidbody.isKinematic = true;
			m_Rigidbody.Sleep ();
		}
	}

	public void SetMovementInput(float relativeSpeed)
	{
		m_MovementInput = relativeSpeed;
	}

	public float GetMovementInput()
	{
		return m_MovementInput;
	}

	public void SetTurnInput(float value)
	{
		m_TurnInput = value;
	}
		
	public float GetTurnInput()
	{
		return m_TurnInput;
	}

	// 목표 방향까지 각을 구한다.
	private float GetRelativeAngleTo(Vector3 pos, Quaternion currentRotation)
	{
		// Gives the signed yaw, in -180..180 degrees, from currentRotation to facing pos.
		// ToAngleAxis returns an unsigned angle plus an axis, so a downward axis flips it: 30
		// degrees about -Y becomes 330, then -30.
		Vector3 forward = pos - transform.position;
		Quaternion wanted = Quaternion.LookRotation(forward) * Quaternion.Inverse(currentRotation);
		float angle;
		Vector3 axis;
		wanted.ToAngleAxis(out angle, out axis);
		float rotationAngle = angle;
		if (axis.y < 0.0f){
			rotationAngle = 360.0f - angle;
		}
		if (rotationAngle > 180.0f){
			rotationAngle -= 360.0f;
		}
		return rotationAngle;
	}

	/// <summary>
	/// Reads a delta rotation as a signed yaw in the same way as GetRelativeAngleTo. It sets full
	/// turn input beyond 5 degrees and proportional input below that, so 2.5 gives 0.5. With
	/// reversable, a target more than 90 degrees away is reached by turning the rear toward it
	/// instead: 150 becomes -30 and the method returns -1 so the caller can drive backward.
	/// Otherwise it returns 1.
	/// </summary>
	public float RotateTo(Quaternion rotation, bool reversable)
	{
		float finalMoveReverse = 1.0f;
		float angle;
		Vector3 axis;
		rotation.ToAngleAxis(out angle, out axis);
		float rotationAngle = angle;
		if (axis.y < 0.0f) {
			rotationAngle = 360.0f - angle;
		}
		if (rotationAngle > 180.0f) {
			rotationAngle -= 360.0f;
		}

		if (reversable) {
			if (rotationAngle < -90.0f || rotationAngle > 90) {
				if (rotationAngle < -90.0f) {
					rotationAngle += 180.0f;
				} else {
					rotationAngle -= 180.0f;
				}
				finalMoveReverse = -1.0f;

			}
		}

		if (rotationAngle > 5.0f) {
			m_TurnInput = 1.0f;
		} else if (rotationAngle < -5.0f) {
			m_TurnInput = -1.0f;
		} else {
			m_TurnInput = rotationAngle / 5.0f;
		}
		m_TurnBound = rotationAngle;

		return finalMoveReverse;
	}

	public bool isAimed
	{
		get {
			// Only a real target gives a small angle; with no target, UpdateTurretRotation sets
			// 360 so this stays false.
			return Math.Abs(targetAngle) < 1.0f;
		}
	}

	private void UpdateTurretRotation()
	{
		if (m_Setup == null || m_Setup.prefabSetup == null)
			return;

		GameObject turret = m_Setup.prefabSetup.turretObject;
		if (turret == null)
			return;

		float angle;
		GameObject targetObject = m_AI.GetTarget();
		if (targetObject != null) {
			angle = GetRelativeAngleTo(targetObject.transform.position, turret.transform.rotation);
			targetAngle = angle;
		} else {
			// With no target the turret swings back to the hull's facing, aiming at a point one
			// unit ahead of the tank.
			Vector3 fwd = transform.rotation * Vector3.forward;
			angle = GetRelativeAngleTo(transform.position + fwd, turret.transform.rotation);
			targetAngle = 360.0f;
		}

		// Within 0.1 degree the turret is left as it is.
		if (Math.Abs(angle) <= 0.1f)
			return;

		float turn = 0.0f;
		if (angle > 5.0f) {
			turn = 1.0f;
		} else if (angle < -5.0f) {
			turn = -1.0f;
		} else {
			turn = angle / 5.0f;
		}
	
		float max_turn_speed = m_Setup.desc.turret_speed;
		// The step is turn input times turret speed times frame time, clipped to the remaining
		// angle so the turret never passes its aim. For example, angle 2, speed 90 and delta 0.02
		// give input 0.4 and a step of 0.72, which is under 2 and is kept.
		float final_angle = turn * max_turn_speed * Time.deltaTime;
		if (angle < 0.0f) {
			final_angle = Mathf.Max (angle, final_angle);
		} else {
			final_angle = Mathf.Min (angle, final_angle);
		}
		turret.transform.Rotate(0.0f, final_angle, 0.0f);
	}

	private void EngineAudio()
	{
		// If there is no input (the tank is stationary)...
		if (Mathf.Abs (m_MovementInput) < 0.1f && Mathf.Abs (m_TurnInput) < 0.1f) {
			// ... and if the audio source is currently playing the driving clip...
			if (m_MovementAudio.clip == m_EngineDriving) {
				// ... change the clip to idling and play it.
				m_MovementAudio.clip = m_EngineIdling;
				// Each clip switch picks a fresh pitch within m_PitchRange of the starting pitch.
				m_MovementAudio.pitch = UnityEngine.Random.Range (m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
				m_MovementAudio.Play ();
			}
		} else {
			// Otherwise if the tank is moving and if the idling clip is currently playing...
			if (m_MovementAudio.clip == m_EngineIdling) {
				// ... change the clip to driving and play.
				m_MovementAudio.clip = m_EngineDriving;
				m_MovementAudio.pitch = UnityEngine.Random.Range (m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
				m_MovementAudio.Play ();
			}
		}
	}

	private void FixedUpdate()
	{
		// AI movement runs only on the server. A path with fewer than two points is not advanced,
		// but MoveToTarget still steers toward any target already set.
		if (isServer && m_AI.AI_Move) {
			if (path != null && path.linePoints.Count > 1) {
				UpdatePath ();	
			}
			MoveToTarget ();
			UpdateMovement ();
			UpdateTurretRotation ();
		} else if (!isLocalPlayer) {
			UpdateTurretRotation ();
		} else {
			UpdateMovement ();
			UpdateTurretRotation ();
			EngineAudio ();
		}
	}

	public void UpdateMovement ()
	{
		Move ();
		Turn ();
	}

	private void Move()
	{
		if (m_Setup.desc.max_speed != 0 && m_MovementInput != 0) {
			// Adjust the position of the tank based on the input.
			m_Rigidbody.AddForce(transform.forward * m_MovementInput * m_Speed * Time.deltaTime * 500.0f);
		}
		// The description speed is converted as km/h to m/s, so 36 gives 10. A faster velocity is
		// scaled back to that length and keeps its direction.
		var max_speed = (m_Setup.desc.max_speed * 1000.0f) / 3600.0f;
		// speed limit
		var max_squared = max_speed * max_speed;
		if (m_Rigidbody.velocity.sqrMagnitude > max_squared) {
			m_Rigidbody.velocity = m_Rigidbody.velocity.normalized * max_speed;
		}

		if (animator != null){
			animator.SetFloat("speed", m_Rigidbody.velocity.magnitude);
			animator.SetFloat("rotation", m_TurnInput);
		}
	}

	private void Turn()
	{
		var rotation_speed = m_Setup.desc.rotation_speed;
		if (rotation_speed == 0)
			return;
		// The degree step is turn input times rotation_speed times frame time, clipped by
		// m_TurnBound so the hull stops at the heading RotateTo chose.
		float final_angle = m_TurnInput * rotation_speed * Time.deltaTime;
		if (m_TurnBound < 0.0f){
			final_angle = Mathf.Max (m_TurnBound, final_angle);
		}
		else{
			final_angle = Mathf.Min (m_TurnBound, final_angle);
		}

		if (final_angle != 0){
			Quaternion turnRotation = Quaternion.Euler (0f, final_angle, 0f);
			m_Rigidbody.MoveRotation(m_Rigidbody.rotation * turnRotation);
		}
	}

	/// <summary>
	/// Clears motion, inputs and the dust trail; ReEnableParticles starts the trail again.
	/// </summary>
	public void SetDefaults()
	{
		m_Rigidbody.velocity = Vector3.zero;
		m_Rigidbody.angularVelocity = Vector3.zero;

		m_MovementInput = 0f;
		m_TurnInput = 0f;

		m_dustTrail.Clear ();
		m_dustTrail.Stop();
	}

	public void ReEnableParticles()
	{
		m_dustTrail.Play();
	}

	void OnDisable()
	{
		// The current constraints are saved first so that OnEnable can restore them. While
		// disabled, the tank cannot be moved or rotated by physics.
		m_OriginalConstrains = m_Rigidbody.constraints;
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;

		m_AI.ShowAimed (false);
	}

	void OnEnable()
	{
		m_Rigidbody.constraints = m_OriginalConstrains;
	}

	// - AI -
	private void MoveToTarget()
	{
		// Turns toward the target only while it is more than one unit away. Speed input is squared
		// distance over slowDistance, kept within 0..1, so 0.5 units away gives 0.25 and anything
		// past one unit gives full speed.
		if (isMoving) {
			Vector3 distanceToTarget = targetPosition - transform.position;
			// - 회전 -
			if (distanceToTarget.sqrMagnitude > 1.0) {
				Quaternion destQ = Quaternion.LookRotation(distanceToTarget) * Quaternion.Inverse(m_Rigidbody.rotation);
				RotateTo (destQ, false);
			}

			// - 이동 제어	-
			float moveInput = 0.0f;
			if (distanceToTarget.sqrMagnitude > 0.0f) {
				const float slowDistance = 1.0f;
				moveInput = distanceToTarget.sqrMagnitude / slowDistance;
				moveInput = Mathf.Max(Mathf.Min (moveInput, 1.0f), 0.0f);
			}
			SetMovementInput (moveInput);
		} else {
			SetMovementInput (0.0f);
			SetTurnInput (0.0f);
		}

	}

	public bool isAIPath
	{
		get {
			return AIPath;
		}
	}

	public bool hasPath
	{
		get {
			return path != null;
		}
	}

	/// <summary>
	/// Destroys the drawn line of the current path as well as dropping it.
	/// </summary>
	public void ClearPath()
	{
		if (path != null) {
			path.DestroyLine ();
			path = null;
		}
		isMoving = false;
	}

	public void SetPath(Path newPath, bool isAI)
	{
		currentPathDistance = 0.0f;
		ClearPath ();
		path = newPath;
		AIPath = isAI;
	}

	public void SetTargetTo(Vector3 position)
	{
		targetPosition = position;
		isMoving = true;
	}

	private void UpdatePath()
	{
		// Chases a point 3 units further along the path than currentPathDistance, flattened to y =
		// 0. Progress moves forward only when that point is closer than 3, and only by the
		// shortfall, so at 1.2 away it grows by 1.8. Once less than ARRIVED_DISTANCE of line
		// length remains, the path is destroyed and movement stops.
		const float search_dist = 3.0f;

		Vector3 nextTarget = path.GetPoint (currentPathDistance + search_dist);
		nextTarget.y = 0;

		Vector3 v = nextTarget - m_Rigidbody.position;
		float distanceToTarget = v.magnitude;
		if (path.line.GetLength () - currentPathDistance < ARRIVED_DISTANCE) {
			path.DestroyLine ();
			path = null;
			isMoving = false;
		} else {
			SetTargetTo (nextTarget);
			if (distanceToTarget < search_dist) {
				currentPathDistance += search_dist - distanceToTarget;
			}
		}
	}


	[ClientRpc]
	public void RpcEffect(string effect)
	{
		// Each client loads the named effect prefab, spawns it at the tank's pose and destroys it
		// after 5 seconds.
		GameObject prefab = Resources.Load("Prefabs/Effect/" + effect, typeof(GameObject)) as GameObject;
		UnityEngine.Object obj = Instantiate (prefab, transform.position, transform.rotation);
		Destroy (obj, 5.0f);
	}
}
