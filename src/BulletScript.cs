using UnityEngine;
using Mirror;
using EZCameraShake;

public class BulletScript : NetworkBehaviour
{
    public Rigidbody rigidBody;
    public string TargetTag;
    public GameObject Shooter;
    public int DamageAmount;
    public GameObject HitEffect;
    public float RecoilPower;
    public float RecoilTime;
    public float SplashDamage;
    public float SplashDamageRange;
    CameraShaker CS;
    public float destroyAfter = 5f;
    public float force = 1000f;
    public bool CanDamage = true;
    public override void OnStartServer()
    {
        // The server despawns the bullet after destroyAfter seconds (5 by default), even if it
        // hits nothing.
        Invoke(nameof(DestroySelf), destroyAfter);
        CS = FindObjectOfType<CameraShaker>();
    }
    void Start()
    {
        
    }

    void Update()
    {
        // Velocity is overwritten every frame, so speed stays at force along the current forward.
        rigidBody.velocity = transform.forward * force;
    }
    [Server]
    void DestroySelf()
    {
        NetworkServer.Destroy(gameObject);
    }
    [ServerCallback]
    void OnTriggerEnter(Collider co)
    {
        if (co.gameObject.tag == "Player")
        {
            if(co.gameObject != Shooter)
            {
                if (CanDamage)
                {
                        // This is cleared before dealing damage, so a second trigger before the
                        // despawn takes effect deals none.
                        CanDamage = false;
                        co.gameObject.GetComponent<PlayerScript>().RpcGetDamaged(DamageAmount, transform.forward, RecoilPower, RecoilTime);
                        Destroyer();
                }
            }
        }
        else if (co.gameObject.tag == "Drone")
        {
            // Drone bullets never damage drones.
            if (Shooter.tag != "Drone")
            {
                if (co.gameObject != Shooter)
                {
                    if (CanDamage)
                    {
                        CanDamage = false;
                        co.gameObject.GetComponent<AIDroneScript>().RpcGetDamaged(DamageAmount);
                        Destroyer();
                    }
                }
            }
        }
        else if (co.gameObject != gameObject)
        {
            Destroyer();
        }
    }
    public void Destroyer()
    {
        // Splash runs on every ending hit, so a directly hit target in range takes DamageAmount
        // plus SplashDamage.
        SplashDamageSystem();
        Destroy(Instantiate(HitEffect, transform.position + transform.forward * -3f, Quaternion.identity), 3);
        NetworkServer.Destroy(gameObject);
    }
    public void SplashDamageSystem()
    {
        Collider[] Hits = Physics.OverlapSphere(transform.position, SplashDamageRange);
        for (int i = 0; i < Hits.Length; i++)
        {
            if (Hits[i].gameObject.tag == "Player")
            {
                // There is no mask and no Shooter check, so a shooter in range is hit too. The int
                // cast truncates, e.g. 7.9 becomes 7.
                Hits[i].gameObject.GetComponent<PlayerScript>().RpcGetDamaged((int)SplashDamage, transform.forward, RecoilPower, RecoilTime);
            }
            else if (Hits[i].gameObject.tag == "Drone")
            {
                Hits[i].gameObject.GetComponent<AIDroneScript>().RpcGetDamaged((int)SplashDamage);
            }
        }
    }
}
