using UnityEngine;
using Mirror;
using UnityEngine.AI;
using EZCameraShake;
public class AIDroneScript : NetworkBehaviour
{
    public Transform[] Targets;
    public int CurrentTarget;
    private NavMeshAgent NMA;
    public bool Pathing;
    public float ReachDistance;
    public float DetectRange;
    public LayerMask TargetMask;
    public GameObject EnemyTarget;
    public float Interval;
    private float LastShot;
    public GameObject Muzzle;
    public Gun Gun;
    public NetworkIdentity NI;
    public float Health;
    public GameObject DeathEffect;
    public GameObject DamageEffect;
    public CameraShaker cameraShaker;
    public override void OnStartClient()
    {
        CmdAssignAuthority(netId);
        cameraShaker = FindObjectOfType<CameraShaker>();
    }

    [Command]
    void CmdAssignAuthority(uint netID)
    {
        NI.AssignClientAuthority(connectionToClient);
    }
    private void Start()
    {
        // NMA is assigned only on the server, so all movement code must stay behind the same
        // isServer guard.
        if (!isServer)return;
        // Random.Range on ints excludes the max, so this adds 0 to 25. Past the end it re-rolls
        // uniformly: with 10 targets, 3 + 20 = 23 becomes 0 to 9. Targets must be non-empty.
        CurrentTarget += Random.Range(0, 26);
        if (CurrentTarget >= Targets.Length)
        {
            CurrentTarget = Random.Range(0, Targets.Length);
        }
        NMA = GetComponent<NavMeshAgent>();
        for (int i = 0; i < Targets.Length; i++)
        {
            // This flattens each target to y = 0 by editing the shared target transforms
            // themselves.
            Targets[i].position = Vector3.Scale(Targets[i].position, new Vector3(1, 0, 1));
        }
    }
    private void Update()
    {
        if (!isServer)return;
        if (Pathing)
        {
            PathingMovement();
            FindTarget();
        }
        else
        {
            AggroHandle();
        }
    }
    public void PathingMovement()
    {
        if (Vector3.Distance(transform.position, Targets[CurrentTarget].position) < ReachDistance)
        {
            // Same re-roll rule as in Start.
            CurrentTarget += Random.Range(0, 26);
            if (CurrentTarget >= Targets.Length)
            {
                CurrentTarget = Random.Range(0, Targets.Length);
            }
        }
        NMA.SetDestination(Targets[CurrentTarget].position);
    }
    public void FindTarget()
    {
        Collider[] TargetsInRange = Physics.OverlapSphere(transform.position, DetectRange, TargetMask);
        for (int i = 0; i < TargetsInRange.Length; i++)
        {
            Vector3 dir = TargetsInRange[i].transform.position - Muzzle.transform.position;
            // No layer mask is used, so a target counts only if it is the first collider hit. Each
            // visible target calls GoAggro, so the last one in the array wins.
            if (Physics.Raycast(Muzzle.transform.position, dir, out RaycastHit hit, DetectRange))
            {
                if(hit.collider.gameObject == TargetsInRange[i].gameObject)
                {
                    GoAggro(hit.collider.gameObject);
                }
            }
        }
    }
    public void GoAggro(GameObject enemy)
    {
        Pathing = false;
        EnemyTarget = enemy;
    }
    public void GoPathing()
    {
        Pathing = true;
    }
    public void AggroHandle()
    {
        if (EnemyTarget == null)return;
        if (Vector3.Distance(transform.position, EnemyTarget.transform.position) < DetectRange)
        {
            NMA.SetDestination(EnemyTarget.transform.position);
            Shoot();
        }
        else
        {
            GoPathing();
        }
    }
    public void Shoot()
    {
        // Fire rate comes from Gun.Interval, and the Interval field is not read here.
        if (Time.time - LastShot > Gun.Interval)
        {
            LastShot = Time.time;
            Fire();
        }
    }
    void Fire()
    {
        // This spawns Muzzle.Length × Burst bullets per shot, e.g. 2 muzzles × 3 = 6.
        for (int i = 0; i < Gun.Muzzle.Length; i++)
        {
            for (int a = 0; a < Gun.Burst; a++)
            {
                GameObject Bullet = Instantiate(Gun.Bullet, Gun.Muzzle[i].transform.position, Gun.Muzzle[i].transform.rotation);
                BulletScript BulletScr = Bullet.GetComponent<BulletScript>();
                BulletScr.Shooter = gameObject;
                BulletScr.DamageAmount = Gun.Damage;
                BulletScr.force = Gun.BulletSpeed;
                Bullet.transform.Rotate(Random.Range(-Gun.Spread, Gun.Spread), Random.Range(0, Gun.Spread), Random.Range(-Gun.Spread, Gun.Spread));
                NetworkServer.Spawn(Bullet);
            }
        }
    }

    [ClientRpc]
    public void RpcGetDamaged(int Value)
    {
        print(Value);
        Health -= Value;
        Destroy(Instantiate(DamageEffect, transform.position, Quaternion.identity), 5);
        if (Health <= 0)
        {
            Death();
        }
    }
    public void Death()
    {
        FindObjectOfType<GameManager>().SlowDown(0.1f);
        cameraShaker.ShakeOnce(4f, 4f, .1f, .1f);
        Destroy(Instantiate(DeathEffect, transform.position, Quaternion.identity), 10);
        Destroy(gameObject);
    }
}
