/*
 * Drives a networked tank's targeting, firing and AI path-following. Start caches components,
 * fills the clip and schedules UpdateTargets once a second. UpdateTargets picks a target from a
 * sphere overlap, sorted by visibility and then distance, and for AI-moved tanks it either clears
 * the path or routes along a NavMesh path. FixedUpdate runs only on instances with authority while
 * the tank is alive: it rechecks line of sight and range, recolours the target marker, drops a
 * target that stays unattackable, updates the reload slider, then reloads and fires. Local players
 * send the chosen player number through CmdSetTarget, AI tanks write targetId directly, and the
 * SyncVar hook maps the number back to an object through GameManager.
 */
using System;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.Networking;

using UnityEngine.Advertisements;

using System.Linq;

using UnityEngine.UI;


public class TankAI : NetworkBehaviour

{
  private Transform myTransform;

  private GameObject targetObject;

  private TankMovement m_Movement;

  private TankShooting m_Shooting;

  private TankHealth m_Health;

  private TankSetup m_Setup;

  public GameObject m_targetCanvas;


  public bool AI_Move;
  public List<Vector3> pathPoints = new List<Vector3>();

  private float reloadElapsed;

  private float fireElapsed;

  private int bullets;

  private bool _hasAuthority;


  private LayerMask aiLineCastMask;

  public Slider m_ReloadSlider;

  public Image m_reloadFillImage;


  private float unattackableTime;

  private bool? lastAttackable;

  private bool targetVisible;

  private void Start()

  {
    // The mask covers every layer except "Invisible", so line-of-sight casts pass through objects
    // on that layer.
    aiLineCastMask = ~(1 << LayerMask.NameToLayer("Invisible"));
    myTransform = transform;
    m_Movement = GetComponent<TankMovement>();
    m_Shooting = GetComponent<TankShooting>();
    m_Health = GetComponent<TankHealth>();
    // m_Setup is assigned inside Reset, so every later use of m_Setup depends on Start having run
    // first.
    Reset();

    // The first call comes after one second and then repeats each second, apart from the
    // FixedUpdate rate.
    InvokeRepeating("UpdateTargets", 1f, 1f);
    if (isLocalPlayer)
    {
      m_ReloadSlider.gameObject.SetActive(true);
    }
    // && binds tighter than ||, so authority goes to server-side AI-moved tanks or to any instance
    // that has hasAuthority.
    if (isServer && AI_Move || hasAuthority)
    {
      _hasAuthority = true;
    }
  }

  public void Reset()
  {
    m_Setup = GetComponent<TankSetup>();
    fireElapsed = 0f;
    reloadElapsed = 0f;
    bullets = m_Setup.desc.clip_size;
  }



  /// <summary>
  /// Both ends are raised one unit. The result is the owner of the first hit's rigidbody, or null
  /// when nothing is hit or the hit collider has no rigidbody.
  /// </summary>
  private GameObject LineCast(Vector3 start, Vector3 end)

  {
    Vector3 offset = new Vector3(0, 1f, 0);
    RaycastHit hit;
    if (Physics.Linecast(start + offset, end + offset, out hit, aiLineCastMask))

    {
      if (hit.rigidbody != null)
        return hit.rigidbody.gameObject;
    }
    return null;
  }




  /// <summary>
  /// Returns radians from atan((A - B) / L), where A is half the target box height, B the muzzle
  /// dummy's world height and L the full 3D distance. For example, A = 1, B = 2 and L = 10 gives
  /// atan(-0.1), about -0.0997, a slight downward aim.
  /// </summary>
  public float GetAngleOfElevation()
  {
    if (targetObject == null)
      return 0f;
    float B = m_Setup.prefabSetup.dummyFire.transform.position.y;
    float A = targetObject.GetComponent<BoxCollider>().size.y / 2;
    float L = (targetObject.transform.position - transform.position).magnitude;
    return Mathf.Atan((A - B) / L);
  }



  /// <summary>
  /// Any other rigidbody in the way, or no hit at all, counts as hidden.
  /// </summary>
  private bool IsVisible(GameObject target)

  {
    GameObject hitObject = LineCast(transform.position, target.transform.position);
    return hitObject == target;

  }

  void FixedUpdate()

  {
    if (!_hasAuthority)
      return;

    if (!m_Health.IsAlive)
      return;


    if (targetObject != null)

    {
      // The cached flag is also read by CheckAndFire and UpdateTargets until the next physics
      // step.
      targetVisible = IsVisible(targetObject);
      bool attackable = false;
      TankAI targetAI = targetObject.GetComponent<TankAI>();
      var distance = (transform.position - targetObject.transform.position).magnitude;
      if (distance < m_Setup.desc.range && targetVisible)
      {
        attackable = true;
      }
      // Repaints only on a change; the null set by clearTarget forces the first paint for a new
      // target.
      if (lastAttackable != attackable || lastAttackable == null)
      {
        Renderer r = targetAI.m_targetCanvas.GetComponentInChildren<Renderer>();
        r.material.color = attackable ? Color.green : Color.red;
        lastAttackable = attackable;
      }

      if (!attackable)
      {
        unattackableTime += Time.deltaTime;
        // After more than two seconds out of range or out of sight, the target is dropped and a
        // search runs at once, which may pick the same tank again.
        if (unattackableTime > 2)
        {
          clearTarget();
          SearchForTarget();
          unattackableTime = 0;
        }
      }
      else
      {
        unattackableTime = 0;
      }
    }

    if (m_ReloadSlider.gameObject.activeSelf)
    {
      // For example, 1.5 s elapsed against a reload_speed of 3 gives 0.5 and a red fill; 1 or more
      // turns it green.
      var value = fireElapsed / m_Setup.desc.reload_speed;
      m_ReloadSlider.value = value;
      bool done = value >= 1;
      m_reloadFillImage.color = done ? Color.green : Color.red;
    }

    // Reloading is checked before firing so a clip refilled this step can shoot now; the timers
    // advance afterwards, so a shot fired this step leaves fireElapsed at one step.
    CheckReload();
    CheckAndFire();
    fireElapsed += Time.fixedDeltaTime;
    reloadElapsed += Time.fixedDeltaTime;
  }


  public GameObject GetTarget()
  {
    return targetObject;
  }

  /// <summary>
  /// With no target, it collects live tanks on the "Players" layer within sight, excluding itself
  /// and only those pairs where both tanks have teamId 1. A dead current target is only cleared
  /// here, and a new one is found on a later call.
  /// </summary>
  void SearchForTarget()
  {

    if (targetObject == null)
    {
      float radius = m_Setup.desc.sight;
      int layerMask = 1 << LayerMask.NameToLayer("Players");
      Collider[] hitColliders = Physics.OverlapSphere(myTransform.position, radius, layerMask);

      Collider[] filtered = hitColliders
          .Where(c => c.gameObject != gameObject
          && c.GetComponent<TankHealth>().IsAlive
          && !(c.GetComponent<TankSetup>().teamId == 1 && m_Setup.teamId == 1))
          .ToArray();

      // sort by enemy directly visible
      // sort by distance
      Array.Sort(filtered, (a, b) => {

        // Each comparison makes two line casts.
        bool aVisible = IsVisible(a.gameObject);
        bool bVisible = IsVisible(b.gameObject);

        if (aVisible && !bVisible) return -1;
        if (bVisible && !aVisible) return 1;

        float dist1 = (a.transform.position - transform.position).sqrMagnitude;
        float dist2 = (b.transform.position - transform.position).sqrMagnitude;

        if (dist1 < dist2) return -1;
        else if (dist1 > dist2) return 1;
        return 0;
      });
      if (filtered.Length > 0)
      {
        setTarget(filtered[0].gameObject);

      }
    }
    else if (!targetObject.GetComponent<TankHealth>().IsAlive)
    {
      clearTarget();
    }

  }

  /// <summary>
  /// Hides the old target's marker and resets lastAttackable so the next target is repainted.
  /// </summary>
  void clearTarget()

  {
    if (targetObject != null)
      targetObject.GetComponent<TankAI>().ShowAimed(false);
    targetObject = null;
    lastAttackable = null;
  }

  /// <summary>
  /// obj must carry TankAI and TankSetup. Only the local player shows the marker and sends the
  /// command.
  /// </summary>
  public void setTarget(GameObject obj)

  {
    clearTarget();
    if (isLocalPlayer)
      obj.GetComponent<TankAI>().ShowAimed(true);

    targetObject = obj;

    int playerId = targetObject.GetComponent<TankSetup>().m_PlayerNumber;

    if (isLocalPlayer)
      CmdSetTarget(playerId);
    if (AI_Move)
      targetId = playerId;
  }

  [SyncVar(hook = "OnTargetIdChanged")]
  int targetId;

  void OnTargetIdChanged(int value)
  {
    // With a hook set, UNet leaves assigning the field to the hook.
    targetId = value;
    targetObject = GameManager.s_Instance.GetObjectByPlayerId(targetId);
  }


  [Command]
  public void CmdSetTarget(int playerId)
  {
    targetId = playerId;
  }

  public void ShowAimed(bool show)

  {
    m_targetCanvas.SetActive(show);
  }

  void UpdateTargets()
  {
    // Targeting and pathing are both skipped while dummyFire is unassigned.
    if (m_Setup.prefabSetup.dummyFire == null)
      return;


    SearchForTarget();
    if (AI_Move && targetObject != null)
    {
      float distance = (transform.position - targetObject.transform.position).magnitude;
      // Subtracting one unit from range makes the tank stop slightly inside firing range.
      if (targetVisible && distance < m_Setup.desc.range - 1)
      {
        ClearPath();
      }
      else
      {
        SetPathTo(targetObject.transform.position, true);
      }
    }
  }

  void CheckReload()
  {
    // The clip refills only once it is empty and reload_speed seconds have passed since the shot
    // that emptied it.
    if (bullets == 0 && reloadElapsed > m_Setup.desc.reload_speed)
    {
      bullets = m_Setup.desc.clip_size;
    }
  }

  void CheckAndFire()
  {
    if (targetObject != null)
    {

      Vector3 v = targetObject.transform.position - transform.position;
      if (targetVisible
          && v.magnitude < m_Setup.desc.range
          && m_Movement.isAimed)
      {
        Fire();
      }
    }
  }

  void Fire()

  {
    // For example, with clip_size 3, clip_reload 0.5 and reload_speed 4, three shots go off more
    // than 0.5 s apart, then the clip refills after more than 4 s.
    var speed = m_Setup.desc.clip_size > 1 ? m_Setup.desc.clip_reload : m_Setup.desc.reload_speed;
    if (fireElapsed > speed && bullets > 0)
    {

      fireElapsed = 0f;
      m_Shooting.Fire();

      bullets--;
      if (bullets == 0)
      {
        reloadElapsed = 0f;
      }

    }

  }


  void ClearPath()

  {
    if (found_path != null)
    {
      found_path.DestroyLine();
      found_path = null;
    }
    m_Movement.ClearPath();
  }

  Path found_path;
  /// <summary>
  /// The old line and movement path are replaced only when a path is found; on failure they stay.
  /// Corners go both into pathPoints and into the Path, whose line is hidden right after being
  /// built.
  /// </summary>
  public void SetPathTo(Vector3 destinationPosition, bool isAI)

  {
    NavMeshPath path = new NavMeshPath();

    if (NavMesh.CalculatePath(transform.position, destinationPosition, NavMesh.AllAreas, path))

    {

      ClearPath();
      pathPoints.Clear();

      Path newPath = new Path();

      for (int corner = 0; corner < path.corners.Length; corner++)

      {
        pathPoints.Add(path.corners[corner]);
        newPath.Append(path.corners[corner]);
      }

      newPath.UpdateLine();

      // automatically hide path line
      newPath.HideLine();

      m_Movement.SetPath(newPath, isAI);

    }

  }

}
