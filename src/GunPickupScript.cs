/*
 * Swaps the pickup's gun index for the caller's and returns the old one.
 */
using UnityEngine;

public class GunPickupScript : MonoBehaviour
{
    public int GunIndex;
    public int GetGun(int current)
    {
        int gun = GunIndex;
        GunIndex = current;
        return gun;
    }
}
