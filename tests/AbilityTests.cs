using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The heroes' abilities, played as the host's local player.
public class AbilityTests
{
    [Fact]
    public void EnergyWeaverBoltCostsTheEnemyTwentyOnceAndFlashesIt()
    {
        Play.Arena("key 1", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(-1, 0.5f);
        Play.Do("aim -1 0.5", "click 0");
        Assert.Equal(2, Play.Named("EnergyBolt").Length);
        Assert.True(Play.Until(() => enemy.currentHealth < 100));
        Assert.Equal(Color.red, Play.ColorOf(enemy.gameObject));
        Play.Do("wait 1");
        Assert.Equal(80, enemy.currentHealth);
    }

    [Fact]
    public void EnergyWeaverBoltWaitsItsCooldownWhileHeldAndHoldsTheHero()
    {
        Play.Arena("key 1", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(-1, 0.5f);
        PlayerMovementController movement = Play.Hero.GetComponent<PlayerMovementController>();
        Play.Do("aim -1 0.5", "hold 0", "wait 0.1");
        Assert.False(Play.Field<bool>(movement, "enableInput"));
        Play.Do("wait 0.2");
        Assert.True(Play.Field<bool>(movement, "enableInput"));
        Play.Do("wait 0.8", "release 0", "wait 1");
        Assert.Equal(60, enemy.currentHealth);
    }

    [Fact]
    public void NullFieldFollowsTheWeaverHurtsEnemiesInsideAndTurnsEnemyShotsIntoShield()
    {
        Play.Arena("key 1", "host", "wait 0.1");
        EnemyHealth inside = Play.Enemy(-2, 0), outside = Play.Enemy(0, 0);
        Play.Health.currentShield = 100;
        Play.Do("click 1", "wait 0.1");
        GameObject field = Play.Named("NullField").Single();
        Assert.Same(Play.Hero.transform, field.transform.parent);
        Play.EnemyBolt(-3, 1.2f, 1, 0);
        Play.Do("wait 0.1");
        Assert.Equal(105, Play.Health.currentShield);
        Assert.Equal(Color.cyan, Play.ColorOf(Play.Hero));
        Play.Do("wait 1");
        Assert.Equal(70, inside.currentHealth);
        Assert.Equal(100, outside.currentHealth);
        Play.Do("wait 2");
        Assert.Empty(Play.Named("NullField"));
    }

    [Fact]
    public void IceSwordsmanShootsOneShardTwiceThenThreeSpreadTwentyDegrees()
    {
        Play.Arena("key 3", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(-1, 0.5f);
        Play.Do("aim -1 0");
        var health = new System.Collections.Generic.List<int>();
        foreach (int shards in new[] { 1, 1, 3, 1 })
        {
            Play.Do("click 0");
            var local = Play.Named("IceShard").Select(o => o.GetComponent<BasicPlayerProjectile>()).Where(p => p.isLocalSpawn).ToList();
            Assert.Equal(shards, local.Count);
            Assert.Equal(shards * 2, Play.Named("IceShard").Length);
            var angles = local.Select(p => (int)System.Math.Round(Mathf.Atan2(Play.Field<float>(p, "yDir"), Play.Field<float>(p, "xDir")) * Mathf.Rad2Deg));
            Assert.Equal(new[] { 0, 20, -20 }.Take(shards), angles);
            Play.Do("wait 1.1");
            health.Add(enemy.currentHealth);
        }
        Assert.Equal(new[] { 80, 60, 0, 0 }, health);
        Assert.True(enemy == null);
    }

    [Fact]
    public void IceAreaAtTheMouseHurtsEnemiesAndShieldsItsOwnerInside()
    {
        Play.Arena("key 3", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(-1, 0);
        Play.Health.currentShield = 100;
        Play.Do("aim -1.5 0", "click 1", "wait 1.1");
        GameObject area = Play.Named("IceArea").Single();
        Assert.True(Vector3.Distance(new Vector3(-1.5f, 0), area.transform.position) < 0.01f);
        Assert.Equal(90, enemy.currentHealth);
        Assert.Equal(120, Play.Health.currentShield);
        Play.Do("wait 2");
        Assert.Empty(Play.Named("IceArea"));
    }

    [Fact]
    public void IceWallAtTheMouseStopsEnemyShotsAndFlashesRed()
    {
        Play.Arena("key 3", "host", "wait 0.1");
        Play.Do("aim -1.5 0", "click 2", "wait 0.1");
        GameObject wall = Play.Named("IceWall").Single();
        Assert.True(Vector3.Distance(new Vector3(-1.5f, 0), wall.transform.position) < 0.01f);
        Assert.Equal(Play.Hero.GetComponent<NetworkIdentity>().netId, Play.Field<NetworkInstanceId>(wall.GetComponent<IceSwordsmanIceWall>(), "ownerNetId"));
        GameObject bolt = Play.EnemyBolt(1, 0, -1, 0);
        Assert.True(Play.Until(() => !bolt.activeSelf));
        Assert.Equal(Color.red, Play.ColorOf(wall));
        Assert.True(bolt.transform.position.x > -1);
        Play.Do("wait 3");
        Assert.Equal(200, Play.Health.currentShield);
        Assert.Empty(Play.Named("IceWall"));
    }

    [Fact]
    public void TankShellDamageFallsWithItsFlightTime()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        EnemyHealth near = Play.Enemy(-1.5f, 0.7f), far = Play.Enemy(-0.5f, 0.7f);
        Play.Do("aim 1 0.7", "click 0", "wait 1");
        Assert.InRange(100 - near.currentHealth, 26, 30);
        Assert.InRange(100 - far.currentHealth, 12, 22);
        // A shell still flying after a second, with a longer live time set, does no damage rather than healing
        Arena.Set(Play.Hero.GetComponent<TankBasicAttackController>(), "attackLiveTime", 2f);
        EnemyHealth beyond = Play.Enemy(0.8f, 0.7f);
        Play.Do("aim 5 0", "click 0", "wait 2");
        Assert.Equal(100, beyond.currentHealth);
    }

    [Fact]
    public void TankExplosionHitsEveryEnemyInTheBlastAndShieldsTheTankPerHit()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        EnemyHealth a = Play.Enemy(-2, 0.5f), b = Play.Enemy(-3.8f, -0.8f), c = Play.Enemy(-3, 1.2f), far = Play.Enemy(0, 0);
        Play.Health.currentShield = 150;
        Play.Do("click 1");
        Assert.True(Play.Until(() => Play.ColorOf(Play.Hero) == Color.cyan));
        Play.Do("wait 0.3");
        Assert.Equal(new[] { 70, 70, 70, 100 }, new[] { a.currentHealth, b.currentHealth, c.currentHealth, far.currentHealth });
        Assert.Equal(165, Play.Health.currentShield);
    }
}
