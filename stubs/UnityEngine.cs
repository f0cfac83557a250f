// Stand-in for the Unity engine, which no registry serves: the members that src/ and example/ call, a static
// scene, box physics and Engine.Frame, which runs one frame as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z)
    {
        this.x = x; this.y = y; this.z = z;
    }
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Angle(Vector3 from, Vector3 to) => MathF.Acos(Math.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / from.magnitude / to.magnitude, -1, 1)) / Mathf.Deg2Rad;
    // Eases along the straight line between the two.
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
}

// Euler angles in degrees, turned in Unity's order: Z, then X, then Y.
public struct Quaternion
{
    public Vector3 eulerAngles;
    public static Quaternion identity => new Quaternion();
    internal Vector3 Apply(Vector3 v, float sign)
    {
        foreach (int axis in sign > 0 ? new[] { 2, 0, 1 } : new[] { 1, 0, 2 })
        {
            float a = eulerAngles[axis] * sign * Mathf.Deg2Rad, c = MathF.Cos(a), s = MathF.Sin(a);
            v = axis == 0 ? new Vector3(v.x, v.y * c - v.z * s, v.z * c + v.y * s)
                : axis == 1 ? new Vector3(v.x * c + v.z * s, v.y, v.z * c - v.x * s)
                : new Vector3(v.x * c - v.y * s, v.y * c + v.x * s, v.z);
        }
        return v;
    }
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180, Infinity = float.PositiveInfinity;
    public static float Abs(float f) => MathF.Abs(f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    internal static System.Random Source = new System.Random(1);
    public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
    public static int Range(int min, int max) => Source.Next(min, max);
}

public static class Time
{
    /// <summary>
    /// These are plain settable fields in this stub, unlike Unity, where time, deltaTime and
    /// unscaledDeltaTime are read-only and only timeScale can be set.
    /// </summary>
    public static float time, deltaTime, unscaledDeltaTime, timeScale = 1;
}

/// <summary>
/// Only three keys exist in this stub, unlike Unity's KeyCode, which covers the whole keyboard and
/// the mouse buttons.
/// </summary>
public enum KeyCode { E, O, P }

// Set by the example: the keys pressed this frame, the mouse buttons and axes held, the mouse's pixel.
public static class Input
{
    public static HashSet<KeyCode> KeysDown = new();
    public static HashSet<int> Buttons = new();
    public static Dictionary<string, float> Axes = new();
    public static Vector3 mousePosition;
    public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    public static bool GetMouseButton(int button) => Buttons.Contains(button);
    public static float GetAxisRaw(string axisName) => Axes.GetValueOrDefault(axisName);
}

public class RangeAttribute : Attribute
{
    /// <summary>
    /// The bounds are dropped in this stub, unlike Unity, whose RangeAttribute keeps them as min
    /// and max.
    /// </summary>
    public RangeAttribute(float min, float max) { }
}

public class HideInInspector : Attribute { }

public class WaitForSeconds
{
    internal float Seconds;
    public WaitForSeconds(float seconds) => Seconds = seconds;
}

// A destroyed object, or a part of one, is false and == null, as in Unity.
public class Object
{
    public string name;
    internal bool Destroyed;
    internal virtual bool Alive => !Destroyed;
    public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && o.Alive;
    public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static T FindObjectOfType<T>() => Engine.Live().OfType<T>().FirstOrDefault();

    // An active copy whose fields that pointed into the original point into the copy.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        Dictionary<object, object> parts = new() { [original] = copy, [original.transform] = copy.transform };
        foreach (Component part in original.Components)
        {
            copy.Components.Add((Component)(parts[part] = part.MemberwiseClone()));
        }
        foreach (Component part in copy.Components)
        {
            foreach (FieldInfo field in part.GetType().GetFields(Engine.Members))
            {
                if (field.GetValue(part) is object value && parts.TryGetValue(value, out object mapped))
                {
                    field.SetValue(part, mapped);
                }
            }
        }
        return copy;
    }

    public static void Destroy(Object obj, float t = 0)
    {
        if (t > 0)
        {
            Engine.Schedule(obj, t, () => Destroy(obj));
            return;
        }
        // Destruction happens at once here, unlike Unity, which waits until after the current
        // Update loop. A destroyed component also stays on its object and, since Alive follows the
        // object, stays true, unlike Unity, which removes it.
        obj.Destroyed = true;
        Engine.Objects.Remove(obj as GameObject);
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf = true;
    public Transform transform;
    internal List<Component> Components = new();
    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Engine.Objects.Add(this);
    }
    public void SetActive(bool value) => activeSelf = value;
    public T AddComponent<T>() where T : Component, new()
    {
        // No Awake or OnEnable is sent in this stub, unlike Unity, which sends both at once on an
        // active object.
        T component = new T { gameObject = this };
        Components.Add(component);
        return component;
    }
    public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
    public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
}

public class Component : Object
{
    public GameObject gameObject;
    internal override bool Alive => gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 eulerAngles
    {
        get => rotation.eulerAngles;
        set => rotation.eulerAngles = value;
    }
    public Vector3 forward => TransformDirection(Vector3.forward);
    public Vector3 TransformDirection(Vector3 direction) => rotation.Apply(direction, 1);
    public Vector3 InverseTransformPoint(Vector3 point) => rotation.Apply(point - position, -1);
    /// <summary>
    /// Adds the angles to the Euler angles, unlike Unity, which turns the object about its own
    /// axes.
    /// </summary>
    public void Rotate(float xAngle, float yAngle, float zAngle) => eulerAngles += new Vector3(xAngle, yAngle, zAngle);
    public void LookAt(Vector3 worldPosition)
    {
        Vector3 d = worldPosition - position;
        if (d != Vector3.zero)
        {
            eulerAngles = new Vector3(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)), MathF.Atan2(d.x, d.z), 0) * (180 / MathF.PI);
        }
    }
}

public class MonoBehaviour : Component
{
    internal bool Started;
    public static void print(object message) => Console.WriteLine(message);
    public void Invoke(string methodName, float time) => Engine.Schedule(this, time, () => Engine.Send(this, methodName));
    // Runs the routine to its first yield now, as Unity does, and on from each yield in a later frame.
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            Engine.Schedule(this, (routine.Current as WaitForSeconds)?.Seconds ?? 0, () => StartCoroutine(routine));
        }
    }
    public void StartCoroutine(string methodName, object value) => StartCoroutine((IEnumerator)Engine.Send(this, methodName, value));
}

/// <summary>
/// This stub has no gravity, mass or drag, unlike Unity's Rigidbody; Simulate only adds velocity
/// times deltaTime.
/// </summary>
public class Rigidbody : Component
{
    public Vector3 velocity;
}

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

// Every collider is an axis-aligned box of size, centred on its object.
public class Collider : Component
{
    public Vector3 size = new Vector3(1, 1, 1);
    public bool isTrigger;
    internal Vector3 ClosestPoint(Vector3 p)
    {
        Vector3 min = transform.position - size * 0.5f, max = min + size;
        return new Vector3(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z));
    }
    internal bool Overlaps(Collider other)
    {
        Vector3 nearest = other.ClosestPoint(transform.position);
        return ClosestPoint(nearest) == nearest;
    }
    // How far along dir the ray enters the box; infinity when it misses or starts inside.
    internal float Enter(Vector3 origin, Vector3 dir)
    {
        float near = 0, far = Mathf.Infinity;
        for (int i = 0; i < 3; i++)
        {
            float d = dir[i] == 0 ? 1e-9f : dir[i], a = (transform.position[i] - size[i] * 0.5f - origin[i]) / d, b = a + size[i] / d;
            near = MathF.Max(near, MathF.Min(a, b));
            far = MathF.Min(far, MathF.Max(a, b));
        }
        return near > 0 && near <= far ? near : Mathf.Infinity;
    }
}

public struct Ray
{
    public Vector3 origin, direction;
}

public struct RaycastHit
{
    public Vector3 point;
    public float distance;
    public Collider collider;
}

public static class Physics
{
    static IEnumerable<Collider> In(int layerMask) => Engine.Live().OfType<Collider>().Where(c => (layerMask >> c.gameObject.layer & 1) != 0);
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
    {
        return In(layerMask).Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();
    }
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
    {
        hitInfo = new RaycastHit { distance = maxDistance };
        Vector3 dir = direction.normalized;
        foreach (Collider c in In(layerMask))
        {
            float distance = c.Enter(origin, dir);
            if (distance < hitInfo.distance)
            {
                hitInfo = new RaycastHit { point = origin + dir * distance, distance = distance, collider = c };
            }
        }
        return hitInfo.collider;
    }
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
}

public class Camera : Component
{
    public float fieldOfView = 60;
    public int pixelWidth = 800, pixelHeight = 600;
    /// <summary>
    /// Takes the first camera on an active object, unlike Unity, which looks for an enabled camera
    /// tagged MainCamera.
    /// </summary>
    public static Camera main => Object.FindObjectOfType<Camera>();
    public Ray ScreenPointToRay(Vector3 pos)
    {
        float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        Vector3 dir = new Vector3((pos.x * 2 / pixelWidth - 1) * h * pixelWidth / pixelHeight, (pos.y * 2 / pixelHeight - 1) * h, 1);
        return new Ray { origin = transform.position, direction = transform.TransformDirection(dir) };
    }
}

public class Mesh : Object
{
    public Vector3[] vertices;
    public int[] triangles;
    public void Clear()
    {
        vertices = new Vector3[0];
        triangles = new int[0];
    }
    /// <summary>
    /// Empty in this stub, unlike Unity, which computes the normals from the triangles.
    /// </summary>
    public void RecalculateNormals() { }
}

public class MeshFilter : Component
{
    public Mesh mesh;
}

// Unity's part: the scene, and one frame of dt seconds at a time.
public static class Engine
{
    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public static List<GameObject> Objects = new();
    static List<(Object Owner, float Due, Action Run)> Pending = new();
    static HashSet<(Collider, Collider)> Contacts = new();

    public static void Reset()
    {
        Objects.Clear();
        Pending.Clear();
        Contacts.Clear();
        Time.time = 0;
        Time.timeScale = 1;
        Random.Source = new System.Random(1);
    }

    public static void Frame(float dt)
    {
        Time.unscaledDeltaTime = dt;
        Time.deltaTime = dt * Time.timeScale;
        Time.time += Time.deltaTime;
        Each("Start");
        // FixedUpdate runs once per frame with the frame's deltaTime, unlike Unity, which runs it
        // zero or more times per frame on a fixed step.
        Each("FixedUpdate");
        Simulate();
        Each("Update");
        var due = Pending.Where(p => p.Due <= Time.time).ToList();
        Pending.RemoveAll(due.Contains);
        foreach (var p in due.Where(p => p.Owner))
        {
            p.Run();
        }
        Each("LateUpdate");
    }

    public static List<Component> Live() => Objects.Where(o => o.activeSelf).SelectMany(o => o.Components).ToList();
    internal static void Schedule(Object owner, float delay, Action run) => Pending.Add((owner, Time.time + delay, run));
    internal static object Send(Object target, string method, params object[] args) => target.GetType().GetMethod(method, Members)?.Invoke(target, args);

    // Start once for each new script on an active object; the other messages only after it.
    static void Each(string method)
    {
        foreach (MonoBehaviour script in Live().OfType<MonoBehaviour>())
        {
            if (script && script.gameObject.activeSelf && script.Started == (method != "Start"))
            {
                script.Started = true;
                Send(script, method);
            }
        }
    }

    // Moves each rigidbody by its velocity; a trigger that starts to overlap a solid collider tells both objects' scripts.
    static void Simulate()
    {
        List<Component> live = Live();
        foreach (Rigidbody body in live.OfType<Rigidbody>())
        {
            body.transform.position += body.velocity * Time.deltaTime;
        }
        List<Collider> colliders = live.OfType<Collider>().ToList();
        Contacts.RemoveWhere(c => !c.Item1 || !c.Item2);
        // Only pairs of a trigger and a solid collider are reported, and no Rigidbody is needed.
        // Unity also reports two triggers meeting, and sends nothing unless one side has a
        // Rigidbody.
        foreach (Collider trigger in colliders.Where(c => c.isTrigger))
        {
            foreach (Collider solid in colliders.Where(c => !c.isTrigger && c.gameObject != trigger.gameObject))
            {
                if (!trigger || !solid || !trigger.Overlaps(solid))
                {
                    Contacts.Remove((trigger, solid));
                }
                else if (Contacts.Add((trigger, solid)))
                {
                    Tell(trigger.gameObject, solid);
                    Tell(solid.gameObject, trigger);
                }
            }
        }
    }

    static void Tell(GameObject gameObject, Collider other)
    {
        foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>().Where(s => s))
        {
            Send(script, "OnTriggerEnter", other);
        }
    }
}
