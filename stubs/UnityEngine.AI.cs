// Stand-in for Unity's NavMeshAgent, which no registry serves.

namespace UnityEngine.AI;

// Walks its object over the ground plane toward the destination at speed, facing its way.
public class NavMeshAgent : MonoBehaviour
{
    public float speed = 3.5f, stoppingDistance;
    Vector3 Destination;
    void Start() => Destination = transform.position;
    public bool SetDestination(Vector3 target)
    {
        Destination = target;
        return true;
    }
    void Update()
    {
        Vector3 way = Vector3.Scale(Destination - transform.position, new Vector3(1, 0, 1));
        if (way.magnitude > stoppingDistance)
        {
            transform.LookAt(transform.position + way);
            transform.position += way.normalized * Mathf.Min(speed * Time.deltaTime, way.magnitude - stoppingDistance);
        }
    }
}
