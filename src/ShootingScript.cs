using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
public class ShootingScript : NetworkBehaviour
{
    public Gun[] Guns;
    public int SelGun;

    void Start()
    {

    }

    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Shoot();
        }
        if(Input.GetKeyDown(KeyCode.O))
        {
            CmdChangeGun(1);
        }
        if(Input.GetKeyDown(KeyCode.P))
        {
            CmdChangeGun(0);
        }
    }
    public void Shoot()
    {
        if (Guns[SelGun].CanShoot)
        {
            CmdFire();
        }
    }
    [Command]
    void CmdFire()
    {
        // The server rechecks its own CanShoot, which FireRate toggles.
        if (!Guns[SelGun].CanShoot)
        {
            return;
        }
        for (int i = 0; i < Guns[SelGun].Muzzle.Length; i++)
        {
            for (int a = 0; a < Guns[SelGun].Burst; a++)
            {
                GameObject Bullet = Instantiate(Guns[SelGun].Bullet, Guns[SelGun].Muzzle[i].transform.position, Guns[SelGun].Muzzle[i].transform.rotation);
                BulletScript BulletScr = Bullet.GetComponent<BulletScript>();
                BulletScr.Shooter = gameObject;
                BulletScr.DamageAmount = Guns[SelGun].Damage;
                BulletScr.force = Guns[SelGun].BulletSpeed;
                Bullet.transform.Rotate(0, Random.Range(-Guns[SelGun].Spread, Guns[SelGun].Spread), 0);
                NetworkServer.Spawn(Bullet);

            }
        }
        // Cooldown is tracked per gun index, so each gun keeps its own timer.
        StartCoroutine(FireRate(SelGun));
        RpcOnFire();
    }
    [Command]
   public void CmdChangeGun(int gun)
    {
        // Valid indices are 0 to Guns.Length - 1, and anything else is dropped.
        if (gun < 0 || gun >= Guns.Length)
        {
            return;
        }
        RpcChangeGun(gun);
        SelGun = gun;
    }
    [ClientRpc]
    void RpcChangeGun(int gun)
    {
        // This hides the gun at this client's current SelGun before overwriting it, so that value
        // must match the gun shown.
        Guns[SelGun].GunObject.SetActive(false);
        SelGun = gun;
        Guns[SelGun].GunObject.SetActive(true);
        // The new gun is marked ready even while its cooldown is still running.
        Guns[SelGun].CanShoot = true;
    }
    [ClientRpc]
    void RpcOnFire()
    {

    }
    IEnumerator FireRate(int gun)
    {
        Guns[gun].CanShoot = false;
        yield return new WaitForSeconds(Guns[gun].Interval);
        Guns[gun].CanShoot = true;
    }
}
