using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FieldOfView : MonoBehaviour
{
    public float viewRadius;
    [Range(0, 400)]
    public float viewAngle;
    public int EdgeResolveItterations;

    public List<Transform> VisibleTargets = new List<Transform>();
    public LayerMask TargetMask;
    public LayerMask ObstacleMask;
    public float meshResolution;
    public float offset;
    public float EdgeDistanceThreshold;
    public float maskCutAwayDst = .1f;

    public MeshFilter ViewMeshFilterLight;
    public MeshFilter ViewMeshFilterDark;
    Mesh ViewMesh;
    void Start()
    {
        ViewMesh = new Mesh();
        ViewMesh.name = "ViewMesh";
        // Both filters share one mesh, so each rebuild updates both.
        ViewMeshFilterLight.mesh = ViewMesh;
        ViewMeshFilterDark.mesh = ViewMesh;
        
        // The coroutine is started by name, so renaming it stops the target checks, which run
        // every 0.2 s.
        StartCoroutine("FindTargetWithDelay", .2f);
    }
    IEnumerator FindTargetWithDelay(float delay)
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);
            FindVisibleTargets();
        }
    }
    void LateUpdate()
    {
        DrawFieldOfView();
    }
    public void FindVisibleTargets()
    {
        VisibleTargets.Clear();
        Collider[] TargetsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, TargetMask);
        for (int i = 0; i < TargetsInViewRadius.Length; i++)
        {
            Transform target = TargetsInViewRadius[i].transform;
            Vector3 dirToTarget = (target.position - transform.position).normalized;
            // This is half the angle on each side, so viewAngle 90 accepts targets within 45° of
            // forward.
            if (Vector3.Angle(transform.forward, dirToTarget) < viewAngle / 2)
            {
                float dstToTarget = Vector3.Distance(transform.position, target.position);
                // The ray is capped at the target distance, so obstacles behind the target don't
                // count.
                if (!Physics.Raycast(transform.position, dirToTarget, dstToTarget, ObstacleMask))
                {
                    VisibleTargets.Add(target);
                }
            }
        }
    }
    public void DrawFieldOfView()
    {
        // For example, viewAngle 90 × meshResolution 0.5 gives 45 rays, 2° apart. A step count of
        // 0 yields a mesh with only the origin vertex.
        int stepCount = Mathf.RoundToInt(viewAngle * meshResolution);
        float stepAngleSize = viewAngle / stepCount;
        List<Vector3> ViewPoints = new List<Vector3>();
        ViewCastInfo OldViewCast = new ViewCastInfo();
        for (int i = 0; i < stepCount; i++)
        {
            float angle = transform.eulerAngles.y - viewAngle / 2 + stepAngleSize * i;
            ViewCastInfo NewViewCast = viewCast(angle);
            if (i > 0)
            {
                bool EdgeDistanceThresholdExceeded = Mathf.Abs(OldViewCast.dst - NewViewCast.dst) > EdgeDistanceThreshold;
                // An edge lies between two rays when hit state changes, or when both hit at
                // distances differing by more than EdgeDistanceThreshold.
                if (OldViewCast.hit != NewViewCast.hit || (OldViewCast.hit && NewViewCast.hit && EdgeDistanceThresholdExceeded))
                {
                    EdgeInfo edge = FindEdge(OldViewCast, NewViewCast);
                    // Vector3.zero means no point, so a real edge point at the world origin is
                    // dropped.
                    if (edge.PointA != Vector3.zero)
                    {
                        ViewPoints.Add(edge.PointA);
                    }
                    if (edge.PointB != Vector3.zero)
                    {
                        ViewPoints.Add(edge.PointB);
                    }
                }
            }
            ViewPoints.Add(NewViewCast.point);
            OldViewCast = NewViewCast;
        }
        int vertexCount = ViewPoints.Count + 1;
        Vector3[] Vertices = new Vector3[vertexCount];
        // The mesh is a fan where triangle i is (0, i+1, i+2), giving one fewer triangle than view
        // points. The last three entries stay 0.
        int[] Triangles = new int[(vertexCount - 1) * 3];
        Vertices[0] = Vector3.zero;
        for (int i = 0; i < vertexCount - 1; i++)
        {
            // Points are moved to local space and shifted along local forward by maskCutAwayDst.
            Vertices[i + 1] = transform.InverseTransformPoint(ViewPoints[i]) + Vector3.forward * maskCutAwayDst;

            if (i < vertexCount - 2)
            {
                Triangles[i * 3] = 0;
                Triangles[i * 3 + 1] = i + 1;
                Triangles[i * 3 + 2] = i + 2;
            }
        }
        // Clear comes first because assigning fewer vertices while old triangles index past them
        // raises an error.
        ViewMesh.Clear();
        ViewMesh.vertices = Vertices;
        ViewMesh.triangles = Triangles;
        ViewMesh.RecalculateNormals();
    }
    EdgeInfo FindEdge(ViewCastInfo min, ViewCastInfo max)
    {
        float minAngle = min.angle;
        float maxAngle = max.angle;
        Vector3 minPoint = min.point;
        Vector3 maxPoint = max.point;

        // This bisects the angle gap, and each pass halves it, e.g. 2° over 4 passes narrows to
        // 0.125°.
        for (int i = 0; i < EdgeResolveItterations; i++)
        {
            float angle = (minAngle + maxAngle) / 2;
            ViewCastInfo newViewCast = viewCast(angle);

            bool EdgeDistanceThresholdExceeded = Mathf.Abs(min.dst - newViewCast.dst) > EdgeDistanceThreshold;
            if(newViewCast.hit == min.hit && !EdgeDistanceThresholdExceeded)
            {
                minAngle = angle;
                minPoint = newViewCast.point;
            }
            else
            {
                maxAngle = angle;
                maxPoint = newViewCast.point;
            }
        }
        return new EdgeInfo(minPoint, maxPoint);
    }
    ViewCastInfo viewCast(float globalAngle)
    {
        Vector3 dir = DirFromAngle(globalAngle, true);
        RaycastHit hit;
        if (Physics.Raycast(transform.position + new Vector3(0, offset, 0), dir, out hit, viewRadius, ObstacleMask))
        {
            return new ViewCastInfo(true, hit.point, hit.distance, globalAngle);
        }
        else
        {
            // A miss reports the point at full viewRadius with dst equal to viewRadius.
            return new ViewCastInfo(false, transform.position + new Vector3(0, offset, 0) + dir * viewRadius, viewRadius, globalAngle);
        }
    }
    public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            angleInDegrees += transform.eulerAngles.y;
        }
        // Yaw runs from +Z toward +X, so 0° gives (0,0,1) and 90° gives (1,0,0).
        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), 0, Mathf.Cos(angleInDegrees * Mathf.Deg2Rad));
    }
    public struct ViewCastInfo
    {
        public bool hit;
        public Vector3 point;
        public float dst;
        public float angle;
        public ViewCastInfo(bool _hit, Vector3 _point, float _dst, float _angle)
        {
            hit = _hit;
            point = _point;
            dst = _dst;
            angle = _angle;
        }
    }
    public struct EdgeInfo
    {
        public Vector3 PointA; public Vector3 PointB;
        public EdgeInfo(Vector3 _PointA, Vector3 _PointB)
        {
            PointA = _PointA; PointB = _PointB;
        }
    }
}
