// The start: does Unity's part for src/ and no more. Builds one scene from code, then runs frames
// for each line of typed input and prints what happened.
using System;
using System.Linq;
using EZCameraShake;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Builds the whole scene in the constructor and drives it through Run. The layers decide who hits
/// and sees what: ground is 8, players 9, drones 10 and the wall 11, each matched by a mask of 1
/// &lt;&lt; n below.
/// </summary>
public class Game
{
    public const string Usage = "usage: N [w] [a] [s] [d] [fire] [e|o|p] [mouse X Y]";
    /// <summary>
    /// Serves as both the camera's start offset and the follower's target offset, so a settled
    /// camera sits 15 units up and 6 behind the player.
    /// </summary>
    public static readonly Vector3 CameraOffset = new Vector3(0, 15, -6);
    public GameObject Player, Remote, CameraObject, Pickup, Hint, Bullet;
    public GameObject[] Drones;

    public Game()
    {
        // The engine's lists, clock and random seed are static, so every new Game wipes them
        // first; otherwise scenes would pile up across tests.
        Engine.Reset();
        Make("Ground", new Vector3(0, -0.5f, 0), 8).AddComponent<Collider>().size = new Vector3(200, 1, 200);
        Make("Wall", new Vector3(-8, 1.5f, 4), 11).AddComponent<Collider>().size = new Vector3(1, 3, 8);
        CameraObject = Make("Camera", new Vector3(0, 1, 0) + CameraOffset);
        CameraObject.transform.eulerAngles = new Vector3(60, 0, 0);
        CameraObject.AddComponent<Camera>();
        CameraFollower follower = CameraObject.AddComponent<CameraFollower>();
        follower.Offset = CameraOffset; follower.Speed = 5;
        CameraObject.AddComponent<CameraShaker>();
        Make("GameManager", Vector3.zero).AddComponent<GameManager>();
        // The prefab is inactive, so Live skips it and none of its scripts or colliders run.
        // Instantiate makes active copies and remaps the rigidBody field to the copy's own
        // Rigidbody.
        Bullet = Prefab("Bullet");
        Trigger(Bullet, 0.2f);
        BulletScript bullet = Bullet.AddComponent<BulletScript>();
        bullet.rigidBody = Bullet.AddComponent<Rigidbody>();
        bullet.HitEffect = Prefab("HitEffect");
        bullet.RecoilPower = 5; bullet.RecoilTime = 0.3f; bullet.SplashDamage = 5; bullet.SplashDamageRange = 0.3f;
        Player = MakePlayer("Player", new Vector3(0, 1, 0), true);
        Remote = MakePlayer("Remote", new Vector3(0, 1, 8), false);
        Pickup = Make("GunPickup", new Vector3(3, 1, 0), 0, "GunPickup");
        Trigger(Pickup, 1);
        Pickup.AddComponent<GunPickupScript>().GunIndex = 1;
        Hint = Make("Hint", Vector3.zero);
        Hint.AddComponent<Disabler>();
        Drones = new[] { MakeDrone("DroneA", new Vector3(14, 1, 20)), MakeDrone("DroneB", new Vector3(-14, 1, 4)) };
        // Pixel (400, 300) is the centre of the camera's 800x600 screen. From the camera at (0,
        // 16, -6), pitched 60°, its ray meets the ground near (0, 0, 3.2), straight ahead of the
        // player's start.
        Input.mousePosition = new Vector3(400, 300, 0);
    }

    static GameObject Make(string name, Vector3 position, int layer = 0, string tag = "Untagged")
    {
        GameObject made = new GameObject(name) { layer = layer, tag = tag };
        made.transform.position = position;
        return made;
    }

    static GameObject Prefab(string name)
    {
        GameObject prefab = Make(name, Vector3.zero);
        prefab.SetActive(false);
        return prefab;
    }

    static void Trigger(GameObject owner, float size)
    {
        Collider box = owner.AddComponent<Collider>();
        box.size = new Vector3(size, size, size); box.isTrigger = true;
    }

    /// <summary>
    /// The gun's sole muzzle is the shooter's own object, and the gun object is placed at the
    /// shooter's position.
    /// </summary>
    Gun MakeGun(string name, GameObject shooter, int burst, int damage, float interval, float spread, float speed)
    {
        return new Gun { GunObject = Make(name, shooter.transform.position), Muzzle = new[] { shooter }, Bullet = Bullet, Burst = burst, Damage = damage, Interval = interval, Spread = spread, BulletSpeed = speed };
    }

    GameObject MakePlayer(string name, Vector3 position, bool local)
    {
        GameObject player = Make(name, position, 9, "Player");
        player.AddComponent<Collider>();
        player.AddComponent<NetworkIdentity>().isLocalPlayer = local;
        PlayerScript script = player.AddComponent<PlayerScript>();
        script.rb = player.AddComponent<Rigidbody>();
        script.Speed = 5; script.HitLayer = 1 << 8;
        script.BloodEffect = Prefab("BloodEffect");
        script.DeathEffect = Prefab("DeathEffect");
        script.Visor = Make(name + "Visor", position);
        if (local)
        {
            // Mirror's host refuses commands from an object that it doesn't own, which the stand-in can't tell: only the local player shoots.
            player.AddComponent<ShootingScript>().Guns = new[] { MakeGun("Rifle", player, 1, 10, 0.2f, 2, 30), MakeGun("Shotgun", player, 5, 5, 1, 10, 25) };
            // Only the rifle shows at the start; the tests expect Guns[0] visible and Guns[1]
            // hidden until a switch.
            player.GetComponent<ShootingScript>().Guns[1].GunObject.SetActive(false);
            FieldOfView view = player.AddComponent<FieldOfView>();
            view.viewRadius = 20; view.viewAngle = 90; view.meshResolution = 0.5f; view.EdgeResolveItterations = 4; view.EdgeDistanceThreshold = 0.5f;
            view.TargetMask = 1 << 10; view.ObstacleMask = 1 << 11;
            // Both filters sit on one object and GetComponent<MeshFilter> would find only the
            // first, so each is reached through its own field.
            view.ViewMeshFilterLight = player.AddComponent<MeshFilter>();
            view.ViewMeshFilterDark = player.AddComponent<MeshFilter>();
        }
        return player;
    }

    GameObject MakeDrone(string name, Vector3 home)
    {
        GameObject drone = Make(name, home, 10, "Drone");
        drone.AddComponent<Collider>();
        AIDroneScript ai = drone.AddComponent<AIDroneScript>();
        ai.NI = drone.AddComponent<NetworkIdentity>();
        NavMeshAgent agent = drone.AddComponent<NavMeshAgent>();
        agent.speed = 3; agent.stoppingDistance = 1.5f;
        // Each drone gets 26 waypoints on a circle of radius 4 around its home, one unit up, at i
        // radians, so they wind round about four times; i = 0 gives home + (0, 1, 4).
        ai.Targets = Enumerable.Range(0, 26).Select(i => Make(name + "Waypoint", home + new Vector3(4 * Mathf.Sin(i), 1, 4 * Mathf.Cos(i))).transform).ToArray();
        ai.Pathing = true; ai.ReachDistance = 2; ai.DetectRange = 8; ai.TargetMask = 1 << 9; ai.Health = 30;
        ai.Muzzle = drone;
        ai.Gun = MakeGun(name + "Gun", drone, 1, 10, 1, 3, 20);
        ai.DeathEffect = Prefab("DeathEffect");
        ai.DamageEffect = Prefab("DamageEffect");
        // Runs OnStartServer and then OnStartClient on the drone's network scripts now, before any
        // frame runs.
        NetworkServer.Spawn(drone);
        return drone;
    }

    // Runs one line of input; returns the status line, or the usage for a line it can't read.
    public string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Vector3 mouse = Input.mousePosition;
        // "mouse X Y" may come anywhere after the frame count and needs two integers: "5 w mouse
        // 700 300" sets the mouse to (700, 300) and leaves "5 w". If they don't parse, "mouse"
        // stays in and fails the word check below.
        int at = Array.IndexOf(words, "mouse");
        if (at > 0 && at + 2 < words.Length && int.TryParse(words[at + 1], out int x) && int.TryParse(words[at + 2], out int y))
        {
            mouse = new Vector3(x, y, 0);
            words = words.Take(at).Concat(words.Skip(at + 3)).ToArray();
        }
        string[] held = words.Skip(1).ToArray();
        // Rejects a missing or negative frame count, any unknown word and any repeated word. Zero
        // frames is accepted; it only sets input and reports.
        if (!int.TryParse(words.FirstOrDefault(), out int frames) || frames < 0 || held.Except("w a s d fire e o p".Split(' ')).Any() || held.Distinct().Count() < held.Length)
        {
            return Usage;
        }
        // Nothing is stored until the line passes, so a rejected line leaves input and time as
        // they were.
        Input.mousePosition = mouse;
        // Opposite keys cancel: "a d" gives 0.
        Input.Axes["Horizontal"] = (held.Contains("d") ? 1 : 0) - (held.Contains("a") ? 1 : 0);
        Input.Axes["Vertical"] = (held.Contains("w") ? 1 : 0) - (held.Contains("s") ? 1 : 0);
        Input.Buttons.Clear();
        if (held.Contains("fire"))
        {
            Input.Buttons.Add(0);
        }
        // e, o and p match KeyCode names in lower case. They count as pressed only in the first
        // frame, because KeysDown is cleared after each frame, while the axes and the fire button
        // stay held for every frame.
        Input.KeysDown.UnionWith(Enum.GetValues<KeyCode>().Where(k => held.Contains(k.ToString().ToLower())));
        for (int frame = 0; frame < frames; frame++)
        {
            // Each frame is 1/60 s of real time, which Frame scales by Time.timeScale.
            Engine.Frame(1 / 60f);
            Input.KeysDown.Clear();
        }
        FieldOfView view = Player.GetComponent<FieldOfView>();
        // Facing is folded into 0..360: -73 gives (-73 % 360 + 360) % 360 = 287. Destroyed drones
        // are false and drop out of the list, and the mesh count stays empty until FieldOfView has
        // made a mesh.
        return $"time x{Time.timeScale:0.00} | player {Player.transform.position} facing {(Player.transform.eulerAngles.y % 360 + 360) % 360:0} health {Player.GetComponent<PlayerScript>().Health}"
            + $" gun {Player.GetComponent<ShootingScript>().SelGun} | remote health {Remote.GetComponent<PlayerScript>().Health}"
            + string.Concat(Drones.Where(d => d).Select(d => d.GetComponent<AIDroneScript>()).Select(d => $" | {d.gameObject.name} {d.transform.position} health {d.Health} {(d.Pathing ? "patrolling" : "aggressive")}"))
            + $" | bullets {Engine.Live().OfType<BulletScript>().Count()} | seen {view.VisibleTargets.Count} | mesh {view.ViewMeshFilterLight.mesh?.vertices.Length} | camera {CameraObject.transform.position}";
    }

    public static void Main()
    {
        Game game = new Game();
        // Reads lines until standard input ends and prints one status line, or the usage, for
        // each.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine(game.Run(line));
        }
    }
}
