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
}
