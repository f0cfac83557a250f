/*
 * Plain serializable data for one gun, built by the example's MakeGun and read by the scripts that
 * fire it.
 */
using UnityEngine;

[System.Serializable]
public class Gun
{
    public GameObject GunObject;
    public GameObject[] Muzzle;
    public GameObject Bullet;
    public int Damage;
    public float BulletSpeed;
    public float Spread;
    public int Burst = 1;
    public float Interval;
    public bool CanShoot = true;
}
