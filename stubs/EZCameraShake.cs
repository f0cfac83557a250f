// Stand-in for EZ Camera Shake, which no registry serves: ShakeOnce moves this object by a random offset
// of up to magnitude units that fades in, then out.
using UnityEngine;

namespace EZCameraShake;

public class CameraShaker : MonoBehaviour
{
    float Magnitude, FadeIn = 1, FadeOut = 1, Age;
    Vector3 Offset;
    public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
    {
        Magnitude = magnitude;
        FadeIn = fadeInTime;
        FadeOut = fadeOutTime;
        Age = 0;
    }
    void LateUpdate()
    {
        Age += Time.deltaTime;
        float strength = Magnitude * Mathf.Clamp(Mathf.Min(Age / FadeIn, (FadeIn + FadeOut - Age) / FadeOut), 0, 1);
        Vector3 next = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * strength;
        transform.position += next - Offset;
        Offset = next;
    }
}
