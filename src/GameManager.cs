/*
 * Sets Time.timeScale on demand, then each frame raises it back toward 1 over RecoverTime real
 * seconds.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public float RecoverTime = 1f;
    public void SlowDown(float factor)
    {
        Time.timeScale = factor;
    }
    void Update()
    {
        Time.timeScale = Mathf.Min(Time.timeScale + Time.unscaledDeltaTime / RecoverTime, 1f);
    }
}
