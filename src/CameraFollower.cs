using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    public GameObject Target;
    public Vector3 Offset;
    public float Speed;
    void Start()
    {
        
    }

    void FixedUpdate()
    {
        if (Target)
        {
            // Inside FixedUpdate, deltaTime is the fixed step, so Speed 5 × 0.02 moves 10% of the
            // gap per step.
            transform.position = Vector3.Slerp(transform.position, Target.transform.position + Offset, Speed * Time.deltaTime);
        }
    }
}
