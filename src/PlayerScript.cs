using UnityEngine;
using Mirror;

public class PlayerScript : NetworkBehaviour
{
    public float Speed;
    public Rigidbody rb;
    public int Health = 100;
    public LayerMask HitLayer;
    [HideInInspector] public Vector3 LookPos;
    public float damping;
    [HideInInspector] public bool RecoilMode;
    [HideInInspector] public Vector3 RecoilDir;
    [HideInInspector] public float RecoilPower;
    public GameObject BloodEffect;
    public GameObject DeathEffect;
    public Transform CamPos;
    public GameObject Visor;
    public NetworkIdentity NI;
    ShootingScript SS;
    public Vector3 StartPos;
    int StartHealth;
    void Start()
    {
        SS = GetComponent<ShootingScript>();
        StartHealth = Health;
        // Other players' instances hide the visor and never take the camera or record StartPos.
        if (!isLocalPlayer)
        {
            Visor.SetActive(false);
            return;
        }
        FindObjectOfType<CameraFollower>().Target = gameObject;
        StartPos = transform.position;
    }
    void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        // Both calls run only on this client, and if the ray misses, the previous LookPos stays.
        RpcTargetSetSystem();
        CmdLookSystem(LookPos);
        if (!RecoilMode)
        {
            MovementSystem();
            if (Input.GetKeyDown(KeyCode.E))
            {
                PickupGun();
            }
        }
        else
        {
            // While recoiling, input and pickup are ignored and velocity is forced along
            // RecoilDir.
            rb.velocity = RecoilDir * RecoilPower;
        }
        
    }
    public void PickupGun()
    {
        Collider[] Hits = Physics.OverlapSphere(transform.position, 2f);
        for (int i = 0; i < Hits.Length; i++)
        {
            if (Hits[i].gameObject.tag == "GunPickup")
            {
                // Only the first pickup within 2 units is used, and CmdChangeGun ignores
                // out-of-range indices.
                SS.CmdChangeGun(Hits[i].gameObject.GetComponent<GunPickupScript>().GetGun(SS.SelGun));
                break;
            }
        }

    }
    public void MovementSystem()
    {
        Vector3 cForward = Camera.main.transform.TransformDirection(Vector3.forward);
        cForward.y = 0f;
        cForward = cForward.normalized;
        // This is forward rotated 90° clockwise about Y, so (0,0,1) gives (1,0,0).
        Vector3 cRight = new Vector3(cForward.z, 0f, -cForward.x);
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");
        // Normalizing keeps diagonal movement at Speed, and no input stays zero.
        Vector3 push = (horizontal * cRight + vertical * cForward).normalized;
        push *= Speed;
        rb.velocity = push;
    }
    public void CmdLookSystem(Vector3 PosToLook)
    {
        // The target height is replaced with this object's own y, so only yaw changes.
        transform.LookAt(new Vector3(PosToLook.x, transform.position.y, PosToLook.z));
    }
    public void RpcTargetSetSystem()
    {
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit _ScreenRayHit, Mathf.Infinity, HitLayer))
        {
            LookPos = _ScreenRayHit.point + Vector3.up * 2.5f;
        }
    }
    [ClientRpc]
    public void RpcGetDamaged(int Value, Vector3 dir, float power, float RecoilTime)
    {
        print(Value);
        Health -= Value;
        Destroy(Instantiate(BloodEffect, transform.position, Quaternion.identity), 5);
        RecoilMode = true;
        RecoilDir = dir;
        RecoilPower = power;
        // Each hit schedules its own end call, so the earliest pending one ends recoil.
        Invoke(nameof(RpcEndRecoil), RecoilTime);
        if (Health <= 0)
        {
            Death();
        }
    }
    public void Death()
    {
        Destroy(Instantiate(DeathEffect, transform.position, Quaternion.identity), 10);
        ReSpawn();
    }
    public void ReSpawn()
    {
        transform.position = StartPos;
        // This restores the health captured in Start.
        Health = StartHealth;
    }
    public void RpcEndRecoil()
    {
        RecoilMode = false;
    }
}
