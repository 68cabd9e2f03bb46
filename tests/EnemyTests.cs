using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Waves, spawn protection, enemy AI and health, player health, the plain damage components.
public class EnemyTests
{
    static GameObject[] Enemies { get { return GameObject.FindGameObjectsWithTag("Enemy"); } }

    [Fact]
    public void KeyMSpawnsAWaveOneByOneAlternatingTheKindsAtTheSpawnPoints()
    {
        Play.Arena("key 2", "host", "key m", "wait 0.35");
        Assert.Single(Enemies);
        Play.Do("key m", "wait 1.1");
        GameObject[] wave = Enemies;
        Assert.Equal(new[] { "Slime", "Bat", "Slime", "Bat" }, wave.Select(e => e.name));
        Assert.All(wave, e => Assert.True(e.GetComponent<NetworkIdentity>().netId.Value > 0));
        Vector3[] points = GameObject.FindGameObjectsWithTag("Untagged").Where(o => o.name == "EnemySpawnPoint").Select(o => o.transform.position).ToArray();
        Assert.All(wave, e => Assert.Contains(points, p => Vector3.Distance(p, e.transform.position) < 1.2f));
        Play.Do("wait 2");
        Assert.Equal(4, Enemies.Length);
        Play.Do("key m", "wait 1.5");
        Assert.Equal(8, Enemies.Length);
    }

    [Fact]
    public void StandingInTheWaveTriggerFillsTheBarThenSpawnsAWave()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        GameObject trigger = GameObject.Find("WaveTrigger");
        RectTransform bar = GameObject.Find("NextWaveStatusBar").GetComponent<RectTransform>();
        Assert.True(trigger.GetComponent<Collider2D>().enabled && bar.transform.parent.GetComponent<Canvas>().enabled);
        Play.Do("move 0 1", "wait 1.5", "move 0 0", "wait 1.5");
        Assert.Equal(11, Play.Hero.layer);
        Assert.True(Play.Hero.GetComponent<Rigidbody2D>().isKinematic);
        Assert.InRange(bar.sizeDelta.x, 30, 70);
        Assert.Empty(Enemies);
        Assert.True(Play.Until(() => Enemies.Length > 0, 2));
        Assert.True(bar.sizeDelta.x < 15);
    }

    [Fact]
    public void LeavingTheWaveTriggerEmptiesTheBar()
    {
        Play.Arena("key 2", "host", "move 0 1", "wait 1.5", "move 0 0", "wait 1.5");
        RectTransform bar = GameObject.Find("NextWaveStatusBar").GetComponent<RectTransform>();
        Assert.True(bar.sizeDelta.x > 0);
        Play.Do("move 1 0", "wait 0.8", "move 0 0", "wait 0.5");
        Assert.Equal(0, bar.sizeDelta.x);
        Assert.Equal(0, Play.Hero.layer);
        Assert.False(Play.Hero.GetComponent<Rigidbody2D>().isKinematic);
        Play.Do("wait 3");
        Assert.Empty(Enemies);
    }

    [Fact]
    public void TheSpawnZoneProtectsTheHeroOnlyInside()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        Assert.Equal(11, Play.Hero.layer);
        Assert.True(Play.Hero.GetComponent<Rigidbody2D>().isKinematic);
        Play.Do("move 1 0", "wait 1.2");
        Assert.Equal(0, Play.Hero.layer);
        Assert.False(Play.Hero.GetComponent<Rigidbody2D>().isKinematic);
    }

    [Fact]
    public void AnEnemyWalksToTheClosestHeroStopsWithinItsMinDistanceAndShootsAtIt()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(1.5f, 0, think: true);
        EnemyTargetController targeting = enemy.GetComponent<EnemyTargetController>();
        Play.Do("wait 0.6");
        Assert.Same(Play.Hero.transform, Play.Field<Transform>(targeting, "target"));
        Assert.True(enemy.GetComponent<SpriteRenderer>().flipX);
        Assert.True(enemy.GetComponent<Animator>().GetBool("Moving"));
        Play.Do("wait 4");
        float distance = Vector3.Distance(enemy.transform.position, Play.Hero.transform.position);
        Assert.InRange(distance, 1.0f, 1.9f);
        Assert.Equal(Vector2.zero, enemy.GetComponent<Rigidbody2D>().velocity);
        Assert.False(enemy.GetComponent<Animator>().GetBool("Moving"));
        Play.Do("wait 2");
        Assert.Equal(distance, Vector3.Distance(enemy.transform.position, Play.Hero.transform.position), 3);

        Assert.True(Play.Until(() => Play.Named("EnemyBolt").Length > 0, 2.5f));
        Assert.True(enemy.GetComponent<Animator>().GetBool("Attack"));
        BasicEnemyProjectile bolt = Play.Named("EnemyBolt").Single().GetComponent<BasicEnemyProjectile>();
        Vector2 heading = Play.Hero.transform.position - enemy.transform.position;
        Vector2 flight = new Vector2(bolt.xDir, bolt.yDir);
        double off = System.Math.Acos((flight.x * heading.x + flight.y * heading.y) / (flight.magnitude * heading.magnitude));
        Assert.InRange(off * Mathf.Rad2Deg, 0, 10.5);
        Assert.Equal(1f, flight.magnitude, 3);
    }

    [Fact]
    public void AHitFromAnotherPlayerMakesItTheTargetOnceInAWhile()
    {
        ChooseHeroNetworkManager manager = Play.Arena("key 2", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(1, 0);
        GameObject other = Object.Instantiate(manager.characters[1], new Vector3(3, 0), Quaternion.identity);
        NetworkServer.Spawn(other);
        GameObject third = Object.Instantiate(manager.characters[2], new Vector3(3, 1), Quaternion.identity);
        NetworkServer.Spawn(third);
        Play.Do("wait 0.1");
        EnemyTargetController targeting = enemy.GetComponent<EnemyTargetController>();
        Assert.Same(other.transform, Play.Field<Transform>(targeting, "target"));

        enemy.TakeDamage(5, 0, Play.Hero.GetComponent<NetworkIdentity>().netId);
        Assert.Same(Play.Hero.transform, Play.Field<Transform>(targeting, "target"));
        enemy.TakeDamage(5, 0, third.GetComponent<NetworkIdentity>().netId);
        Assert.Same(Play.Hero.transform, Play.Field<Transform>(targeting, "target"));
        Play.Do("wait 3");
        enemy.TakeDamage(5, 0, third.GetComponent<NetworkIdentity>().netId);
        Assert.Same(third.transform, Play.Field<Transform>(targeting, "target"));
        Assert.Equal(85, enemy.currentHealth);
    }

    [Fact]
    public void AnEnemyAtZeroHealthLeavesTheSceneAndTheAreasThatHeldIt()
    {
        Play.Arena("key 3", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(-1.2f, 0);
        Play.Do("aim -1.2 0", "click 1", "wait 0.1");
        IceSwordsmanIceArea area = Play.Named("IceArea").Single().GetComponent<IceSwordsmanIceArea>();
        enemy.TakeDamage(60, 0, Play.Hero.GetComponent<NetworkIdentity>().netId);
        Assert.Equal(40, enemy.currentHealth);
        enemy.TakeDamage(40, 0, Play.Hero.GetComponent<NetworkIdentity>().netId);
        Play.Do("wait 0.1");
        Assert.True(enemy == null);
        Assert.Empty(Enemies);
        Assert.Empty(Play.Field<System.Collections.Generic.Dictionary<int, EnemyHealth>>(area, "gameObjIdToHealth"));
    }

    [Fact]
    public void AnEnemyShotTakesShieldThenHealthAndTheHudFollows()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        GameObject bolt = Play.EnemyBolt(-1, 0, -1, 0);
        Assert.True(Play.Until(() => !bolt.activeSelf));
        Assert.Equal(190, Play.Health.currentShield);
        Assert.Equal(Color.red, Play.ColorOf(Play.Hero));
        Play.Do("wait 0.1");
        Assert.Equal("190/200", GameObject.Find("ShieldText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(0.95f, GameObject.Find("BigShieldBarFront").transform.localScale.x, 3);
        Assert.Equal(0.95f, Play.Health.shieldBar.localScale.x, 3);

        Play.Health.TakeDamage(186, default(NetworkInstanceId));
        Play.Health.TakeDamage(10, default(NetworkInstanceId));
        Play.Do("wait 0.1");
        Assert.Equal(new[] { 194, 0 }, new[] { Play.Health.currentHealth, Play.Health.currentShield });
        Assert.Equal("194/200", GameObject.Find("HpText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("0/200", GameObject.Find("ShieldText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(0.97f, GameObject.Find("BigHpBarFront").transform.localScale.x, 3);
    }

    [Fact]
    public void ShieldNeverGoesAboveItsMax()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        Play.Health.currentShield = 198;
        Play.Health.AddShield(5);
        Assert.Equal(200, Play.Health.currentShield);
    }

    [Fact]
    public void AHeroAtZeroHealthIsWarpedToARespawnPointWithFullHealthAndShield()
    {
        Play.Arena("key 2", "host", "move 1 0", "wait 1", "move 0 0", "wait 0.5");
        Play.Health.currentHealth = 5;
        Play.Health.currentShield = 0;
        Play.Do("wait 0.1");
        Play.Health.TakeDamage(10, default(NetworkInstanceId));
        Play.Do("wait 0.05");
        Assert.Contains(Play.Hero.transform.position, GameObject.FindGameObjectsWithTag("PlayerRespawn").Select(p => p.transform.position));
        Assert.Equal(new[] { 200, 200 }, new[] { Play.Health.currentHealth, Play.Health.currentShield });
        Assert.Equal("200/200", GameObject.Find("HpText").GetComponent<UnityEngine.UI.Text>().text);
    }

    // A projectile or area that a scene places, with the components its script looks up.
    static T Placed<T>(string name, float x, float y, float radius) where T : NetworkBehaviour
    {
        GameObject prefab = Engine.Asset(name);
        prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<Rigidbody2D>();
        prefab.AddComponent<SpriteRenderer>().enabled = false;
        prefab.AddComponent<CircleCollider2D>().radius = radius;
        prefab.GetComponent<CircleCollider2D>().enabled = false;
        prefab.AddComponent<T>();
        GameObject placed = Object.Instantiate(prefab, new Vector3(x, y), Quaternion.identity);
        NetworkServer.Spawn(placed);
        return placed.GetComponent<T>();
    }

    [Fact]
    public void BasicProjectileHurtsTheEnemyHitboxItReachesThenStops()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        EnemyHealth first = Play.Enemy(1, 2), second = Play.Enemy(2, 2);
        BasicProjectile projectile = Placed<BasicProjectile>("Bullet", 0, 2, 0.2f);
        Arena.Set(projectile, "xDir", 4f);
        Assert.True(Play.Until(() => first.currentHealth < 100));
        Assert.Equal(80, first.currentHealth);
        Assert.Equal(Color.red, Play.ColorOf(first.gameObject));
        Play.Do("wait 1");
        Assert.False(projectile.gameObject.activeSelf);
        Assert.Equal(100, second.currentHealth);
    }

    [Fact]
    public void BasicProjectileMadeAsAChildFollowsItsOwner()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        BasicProjectile projectile = Placed<BasicProjectile>("Orbit", 0, 0, 0.2f);
        projectile.createAsChild = true;
        projectile.childCreateOffset = new Vector3(0, 1);
        Arena.Set(projectile, "ownerNetId", Play.Hero.GetComponent<NetworkIdentity>().netId);
        Play.Do("move 1 0", "wait 1", "move 0 0", "wait 0.5");
        Assert.Equal(Play.Hero.transform.position + new Vector3(0, 1), projectile.transform.position);
        Assert.True(projectile.GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void BasicDamageAreaHurtsEnemiesInsideUntilTheyLeave()
    {
        Play.Arena("key 2", "host", "wait 0.1");
        EnemyHealth enemy = Play.Enemy(2, 2);
        BasicPlayerDamageArea area = Placed<BasicPlayerDamageArea>("Fire", 2, 2, 1f);
        area.GetComponent<Collider2D>().enabled = true;
        Assert.True(Play.Until(() => Play.ColorOf(enemy.gameObject) == Color.red));
        Play.Do("wait 0.8");
        Assert.Equal(90, enemy.currentHealth);
        enemy.transform.position = new Vector3(5, 2);
        Play.Do("wait 1");
        Assert.Equal(90, enemy.currentHealth);
    }
}
