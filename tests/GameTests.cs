// Drive the example's scene; the engine's state is static, so the tests share one class.
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh Game and with it a
    /// reset engine.
    /// </summary>
    readonly Game Game = new Game();
    PlayerScript Player => Game.Player.GetComponent<PlayerScript>();
    PlayerScript Remote => Game.Remote.GetComponent<PlayerScript>();
    ShootingScript Shooting => Game.Player.GetComponent<ShootingScript>();
    FieldOfView View => Game.Player.GetComponent<FieldOfView>();
    AIDroneScript Drone(int i) => Game.Drones[i].GetComponent<AIDroneScript>();
    Vector3 Position(Component part) => part.transform.position;
    /// <summary>
    /// Measures how far the camera is from where its follower aims, which is the player plus the
    /// offset.
    /// </summary>
    float FromCamera() => Vector3.Distance(Game.CameraObject.transform.position, Position(Player) + Game.CameraOffset);
    int Count(string name) => Engine.Objects.Count(o => o.activeSelf && o.name == name);
    BulletScript[] Bullets() => Engine.Live().OfType<BulletScript>().ToArray();

    /// <summary>
    /// Moves the camera with the player, so it already sits at its settled offset and needs no
    /// frames to catch up.
    /// </summary>
    void Teleport(Vector3 position)
    {
        Player.transform.position = position;
        Game.CameraObject.transform.position = position + Game.CameraOffset;
    }

    bool RunUntil(string line, System.Func<bool> done)
    {
        for (int i = 0; i < 240 && !done(); i++)
        {
            Game.Run(line);
        }
        return done();
    }

    [Fact]
    public void CameraEasesTowardThePlayerPlusOffset()
    {
        Game.Run("30 w");
        // After 30 frames the camera has moved at least 0.5 forward from z = -6, yet it still lags
        // behind the player's z - 6.
        Assert.InRange(Game.CameraObject.transform.position.z, -5.5f, Position(Player).z - 6);
        Game.Run("300");
        Assert.True(FromCamera() < 0.01f);
    }

    [Fact]
    public void DisablerHidesItsObjectAtStart()
    {
        Game.Run("1");
        Assert.False(Game.Hint.activeSelf);
    }

    [Fact]
    public void UnreadableLineAsksForTheFormatAndChangesNothing()
    {
        // Each line fails a different check: not a number, no words, an unknown word, mouse with
        // one number, a negative count, a repeat, and in "x mouse 1 1" a valid mouse but no count.
        Assert.All(new[] { "hello", "", "3 x", "2 mouse 5", "-1 w", "2 w w", "x mouse 1 1" }, line => Assert.Equal(Game.Usage, Game.Run(line)));
        Assert.Equal((0, 400), (Time.time, Input.mousePosition.x));
    }

    [Fact]
    public void PlayerMovesAlongTheCamerasForwardThenRightAtSpeed()
    {
        Game.Run("31 w");
        // 2.5 is Speed 5 times 30/60 s along +z.
        Assert.Equal("(0.0, 1.0, 2.5)", Position(Player).ToString());
        Game.Run("61 d");
        Assert.Equal("(5.0, 1.0, 2.6)", Position(Player).ToString());
    }

    [Fact]
    public void PlayerFacesTheGroundPointUnderTheMouse()
    {
        Game.Run("1 mouse 700 300");
        // The ray through pixel (700, 300) from the camera at (0, 16, -6) meets the ground near
        // (10.7, 0, 3.2), and atan2(10.7, 3.2) is about 73°; pixel 100 mirrors it.
        Assert.InRange(Player.transform.eulerAngles.y, 72, 74);
        Game.Run("1 mouse 100 300");
        Assert.InRange(Player.transform.eulerAngles.y, -74, -72);
    }

    [Fact]
    public void FiringSpawnsTheGunsBulletsOncePerInterval()
    {
        Game.Run("1 fire mouse 700 300");
        BulletScript shot = Assert.Single(Bullets());
        Assert.Equal((10, 30f), (shot.DamageAmount, shot.force));
        // The rifle's interval is 0.2 s: 11 frames (0.18 s) give no second bullet, while 16 more
        // (0.27 s in all) do.
        Game.Run("10 fire");
        Assert.Single(Bullets());
        Game.Run("5 fire");
        Assert.Equal(2, Bullets().Length);
    }

    [Fact]
    public void SwitchingShowsTheNewGunReadyToFire()
    {
        Game.Run("1 fire mouse 700 300");
        // o selects gun 1, the shotgun, whose single shot is a burst of five bullets of damage 5.
        Game.Run("1 o");
        Assert.Equal((1, false, true), (Shooting.SelGun, Shooting.Guns[0].GunObject.activeSelf, Shooting.Guns[1].GunObject.activeSelf));
        Game.Run("1 fire");
        Assert.Equal(5, Bullets().Count(b => b.DamageAmount == 5));
        Game.Run("1 p");
        Assert.Equal((0, true, false), (Shooting.SelGun, Shooting.Guns[0].GunObject.activeSelf, Shooting.Guns[1].GunObject.activeSelf));
    }

    [Fact]
    public void PickupSwapsGunsOnlyWhenNearAndInRange()
    {
        GunPickupScript pickup = Game.Pickup.GetComponent<GunPickupScript>();
        // At the start the player is too far from the pickup at x = 3 for e to do anything.
        Game.Run("1 e");
        Assert.Equal(0, Shooting.SelGun);
        Game.Run("12 d");
        Game.Run("1 e");
        Assert.Equal((1, 0), (Shooting.SelGun, pickup.GunIndex));
        pickup.GunIndex = 5;
        Game.Run("1 e");
        Assert.Equal(1, Shooting.SelGun);
    }

    [Fact]
    public void BulletFliesForwardUntilDestroyAfter()
    {
        Game.Run("1 fire mouse 700 300");
        BulletScript shot = Assert.Single(Bullets());
        Vector3 start = Position(shot);
        Game.Run("31");
        // 30 frames at speed 30 carry the bullet 15 units along its forward.
        Assert.True(Vector3.Distance(start + shot.transform.forward * 15, Position(shot)) < 0.01f);
        Game.Run("267");
        Assert.Single(Bullets());
        Game.Run("3");
        // 1 + 31 + 267 = 299 frames keep the bullet and three more remove it, a life of about five
        // seconds.
        Assert.Empty(Bullets());
    }

    [Fact]
    public void BulletHitsAnotherPlayerOrAWallButNotItsShooter()
    {
        Game.Run("1 fire");
        Game.Run("30");
        // Firing straight ahead hits the remote 8 units away: it loses 15 health, the shooter
        // loses none, one hit effect appears and the bullet is gone.
        Assert.Equal((85, 100, 1, 0), (Remote.Health, Player.Health, Count("HitEffect"), Bullets().Length));
        // Pixel 100 aims left at the wall at x = -8; the remote is untouched and a second hit
        // effect appears.
        Game.Run("1 fire mouse 100 300");
        Game.Run("30");
        Assert.Equal((85, 2, 0), (Remote.Health, Count("HitEffect"), Bullets().Length));
    }

    [Fact]
    public void HitPlayerBleedsRecoilsThenRespawnsHealedAtZeroHealth()
    {
        // Drone A now sits 4 units behind the player, inside its detect range of 8.
        Game.Drones[0].transform.position = new Vector3(0, 1, -4);
        Assert.True(RunUntil("1", () => Player.Health < 100));
        Assert.Equal((85, true), (Player.Health, Player.RecoilMode));
        Assert.NotEqual(0, Count("BloodEffect"));
        float z = Position(Player).z;
        Game.Run("6");
        Assert.True(Position(Player).z > z + 0.3f);
        Game.Run("27 d");
        Assert.True(!Player.RecoilMode && Position(Player).x > 0.3f);
        Player.Health = 20;
        // Starting from 20 health, the loop waits until health rises again, then checks that the
        // player is back at the origin.
        Assert.True(RunUntil("1", () => Player.Health > 20));
        Assert.Equal("(0.0, 1.0, 0.0)", Position(Player).ToString());
    }

    [Fact]
    public void RemotePlayerHidesItsVisorAndIgnoresInput()
    {
        Game.Run("30 w fire mouse 700 300");
        Assert.Equal((false, true), (Remote.Visor.activeSelf, Player.Visor.activeSelf));
        Assert.Equal("(0.0, 1.0, 8.0) 0", Position(Remote) + " " + Remote.transform.eulerAngles.y);
    }

    [Fact]
    public void DronesPatrolFlattenedWaypoints()
    {
        Drone(1).Targets = Drone(1).Targets[..2];
        Game.Run("1");
        AIDroneScript drone = Drone(0);
        int first = drone.CurrentTarget;
        Vector3 start = Position(Drone(1));
        float away = Vector3.Distance(Position(drone), drone.Targets[first].position);
        Game.Run("10");
        Assert.True(Vector3.Distance(Position(drone), drone.Targets[first].position) < away && Position(Drone(1)) != start);
        Assert.All(drone.Targets, t => Assert.Equal(0, t.position.y));
        Assert.True(RunUntil("30", () => drone.CurrentTarget != first));
        Assert.True(drone.Pathing && Drone(1).Pathing && Drone(1).CurrentTarget < 2);
    }

    [Fact]
    public void DroneAttacksAPlayerInSightAndRangeOnly()
    {
        // Drone B is 6 units from the player, inside its range of 8, but the wall at x = -8 lies
        // between them, so it keeps patrolling.
        Drone(1).transform.position = new Vector3(-11, 1, 4);
        Teleport(new Vector3(-5, 1, 4));
        Game.Run("30");
        Assert.True(Drone(1).Pathing);
        Teleport(new Vector3(0, 1, 0));
        Drone(0).transform.position = new Vector3(0, 1, -6);
        Game.Run("1");
        Assert.Equal((false, Game.Player), (Drone(0).Pathing, Drone(0).EnemyTarget));
        Game.Run("90");
        Assert.True(Player.Health < 100 && Vector3.Distance(Position(Drone(0)), Position(Player)) < 4);
        Teleport(new Vector3(40, 1, 0));
        Game.Run("1");
        Assert.True(Drone(0).Pathing);
    }

    [Fact]
    public void DroneDiesSlowingTimeAndShakingTheCameraButDronesSpareDrones()
    {
        // A bullet credited to drone A is placed on drone B, so B keeping its 30 health shows that
        // drones spare each other.
        GameObject shot = Object.Instantiate(Game.Bullet, Position(Drone(1)), Quaternion.identity);
        shot.GetComponent<BulletScript>().Shooter = Game.Drones[0];
        NetworkServer.Spawn(shot);
        AIDroneScript drone = Drone(0);
        drone.transform.position = new Vector3(0, 1, 4);
        Assert.True(RunUntil("1 fire", () => drone.Health < 30));
        Assert.Equal((15, 2, 30f), (drone.Health, Count("DamageEffect"), Drone(1).Health));
        Assert.True(RunUntil("1 fire", () => !drone));
        // Right after the kill, time runs at about 0.1, and GameManager raises it by the real
        // frame time over RecoverTime.
        Assert.InRange(Time.timeScale, 0.1f, 0.12f);
        Assert.Equal(1, Count("DeathEffect"));
        Assert.DoesNotContain("DroneA", Game.Run("20"));
        Assert.True(FromCamera() > 0.1f);
        // 300 real frames are 5 s, enough for the time scale to climb back to 1 and for the camera
        // shake to end.
        Game.Run("300");
        Assert.True(Time.timeScale == 1 && FromCamera() < 0.01f);
    }

    [Fact]
    public void FieldOfViewSeesDronesInFrontThatNoWallHides()
    {
        // Drone A at its home (14, 1, 20) is 10 units straight ahead of the player, inside the
        // view radius of 20.
        Teleport(new Vector3(14, 1, 10));
        Game.Run("15");
        Assert.Equal((Drone(0).transform, 46), (Assert.Single(View.VisibleTargets), View.ViewMeshFilterLight.mesh.vertices.Length));
        // Pixel (400, 0) casts straight down from the camera, which sits 6 units behind the
        // player, so the player turns away from the drone.
        Game.Run("15 mouse 400 0");
        Assert.Empty(View.VisibleTargets);
        Teleport(new Vector3(-4, 1, 4));
        Drone(1).transform.position = new Vector3(-12, 1, 4);
        // Drone B is in range and inside the cone, but behind the wall, and the light mesh ends up
        // with more vertices than the open view's 46.
        Game.Run("15 mouse 100 300");
        Assert.Empty(View.VisibleTargets);
        Assert.True(View.ViewMeshFilterLight.mesh.vertices.Length > 46);
    }
}
