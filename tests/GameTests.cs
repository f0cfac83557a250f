// Drives the example's scene as typed input does; the engine's state is static, so the tests share one class.
using System;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class GameTests
{
    readonly Game Game = new Game();

    Vector3 Position(GameObject gameObject) => gameObject.transform.position;
    float Facing() => (Game.Player.transform.eulerAngles.y % 360 + 360) % 360;
    int Count(string name) => Engine.Objects.Count(o => o.activeSelf && o.name == name);
    BulletScript[] Bullets() => Engine.Objects.Where(o => o.activeSelf).Select(o => o.GetComponent<BulletScript>()).Where(b => b).ToArray();
    PlayerScript Player => Game.Player.GetComponent<PlayerScript>();
    ShootingScript Shooting => Game.Player.GetComponent<ShootingScript>();
    AIDroneScript Drone(int i) => Game.Drones[i].GetComponent<AIDroneScript>();

    void Teleport(Vector3 position)
    {
        Game.Player.transform.position = position;
        Game.CameraObject.transform.position = position + Game.CameraOffset;
    }

    bool RunUntil(string line, Func<bool> done, int frames = 240)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Game.Run(line);
        }
        return done();
    }

    [Fact]
    public void CameraEasesTowardThePlayerPlusOffset()
    {
        Game.Run("30 w");
        Vector3 camera = Position(Game.CameraObject);
        Assert.InRange(camera.z, -5.5f, Position(Game.Player).z + Game.CameraOffset.z);
        Game.Run("300");
        Assert.True(Vector3.Distance(Position(Game.CameraObject), Position(Game.Player) + Game.CameraOffset) < 0.01f);
    }

    [Fact]
    public void DisablerHidesItsObjectAtStart()
    {
        Assert.True(Game.Hint.activeSelf);
        Game.Run("1");
        Assert.False(Game.Hint.activeSelf);
    }

    [Fact]
    public void UnreadableLineAsksForTheFormatAndChangesNothing()
    {
        foreach (string line in new[] { "hello", "", "3 x", "2 mouse 5", "-1 w", "2 w w" })
        {
            Assert.Equal(Game.Usage, Game.Run(line));
        }
        Assert.Equal(0, Time.time);
    }

    [Fact]
    public void PlayerMovesAlongTheCamerasForwardThenRightAtSpeed()
    {
        Game.Run("31 w");
        Assert.Equal("(0.0, 1.0, 2.5)", Position(Game.Player).ToString());
        Game.Run("61 d");
        Assert.Equal("(5.0, 1.0, 2.6)", Position(Game.Player).ToString());
    }

    [Fact]
    public void PlayerFacesTheGroundPointUnderTheMouse()
    {
        Game.Run("1 mouse 700 300");
        Assert.InRange(Facing(), 72, 74);
        Game.Run("1 mouse 100 300");
        Assert.InRange(Facing(), 286, 288);
    }

    [Fact]
    public void FiringSpawnsTheGunsBulletsOncePerInterval()
    {
        Game.Run("1 fire mouse 700 300");
        BulletScript shot = Assert.Single(Bullets());
        Assert.Equal((10, 30f), (shot.DamageAmount, shot.force));
        Game.Run("10 fire");
        Assert.Single(Bullets());
        Game.Run("5 fire");
        Assert.Equal(2, Bullets().Length);
    }

    [Fact]
    public void SwitchingShowsTheNewGunReadyToFire()
    {
        Game.Run("1 fire mouse 700 300");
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
        GameObject shot = Assert.Single(Bullets()).gameObject;
        Vector3 start = Position(shot);
        Game.Run("31");
        Assert.True(Vector3.Distance(start + shot.transform.forward * 15, Position(shot)) < 0.01f);
        Game.Run("267");
        Assert.Single(Bullets());
        Game.Run("3");
        Assert.Empty(Bullets());
    }

    [Fact]
    public void BulletHitsAnotherPlayerOrAWallButNotItsShooter()
    {
        Game.Run("1 fire");
        Game.Run("30");
        Assert.Equal((80, 100, 1), (Game.Remote.GetComponent<PlayerScript>().Health, Player.Health, Count("HitEffect")));
        Assert.Empty(Bullets());
        Game.Run("1 fire mouse 100 300");
        Game.Run("30");
        Assert.Equal((80, 2), (Game.Remote.GetComponent<PlayerScript>().Health, Count("HitEffect")));
        Assert.Empty(Bullets());
    }

    [Fact]
    public void HitPlayerBleedsRecoilsThenRespawnsAtZeroHealth()
    {
        Game.Drones[0].transform.position = new Vector3(0, 1, -4);
        Assert.True(RunUntil("1", () => Player.Health < 100));
        Assert.Equal((80, true), (Player.Health, Player.RecoilMode));
        Assert.NotEqual(0, Count("BloodEffect"));
        float z = Position(Game.Player).z;
        Game.Run("6");
        Assert.True(Position(Game.Player).z > z + 0.3f);
        Game.Run("15 d");
        Game.Run("12 d");
        Assert.True(!Player.RecoilMode && Position(Game.Player).x > 0.5f);
        Player.Health = 20;
        Assert.True(RunUntil("1", () => Player.Health <= 0));
        Assert.Equal("(0.0, 1.0, 0.0)", Position(Game.Player).ToString());
    }

    [Fact]
    public void RemotePlayerHidesItsVisorAndIgnoresInput()
    {
        Game.Run("30 w fire mouse 700 300");
        PlayerScript remote = Game.Remote.GetComponent<PlayerScript>();
        Assert.Equal((false, true), (remote.Visor.activeSelf, Player.Visor.activeSelf));
        Assert.Equal("(0.0, 1.0, 8.0) 0", Position(Game.Remote) + " " + Game.Remote.transform.eulerAngles.y);
    }
}
