using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example's arena as a player does: its commands, its loop.
static class Play
{
    /// <summary>
    /// Shared by every test and replaced by each Arena call, which is why the assembly runs tests
    /// one at a time; Do needs an Arena call first.
    /// </summary>
    public static ChooseHeroNetworkManager Manager;

    public static ChooseHeroNetworkManager Arena(params string[] commands)
    {
        Manager = global::Arena.Build();
        Do(commands);
        return Manager;
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            // Any non-null result from a command fails the test at that command.
            Assert.Null(Program.Command(Manager, command));
        }
    }

    public static GameObject Hero { get { return Field<GameObject>(LocalPlayerInfoManager.instance, "localPlayerGameObj"); } }
    public static PlayerHealth Health { get { return Hero.GetComponent<PlayerHealth>(); } }

    // Runs frames until the condition holds; false when it never did within the time.
    public static bool Until(Func<bool> condition, float seconds = 5f)
    {
        for (int i = 0; i < seconds / Engine.step; i++)
        {
            if (condition())
            {
                return true;
            }
            Engine.Run(1);
        }
        // One last check after the final frame, so a condition that turns true on that frame still
        // counts.
        return condition();
    }

    // An enemy of the arena's first or second kind, spawned where a test wants it; it holds still and
    // holds fire unless told to think.
    public static EnemyHealth Enemy(float x, float y, int kind = 0, bool think = false)
    {
        EnemySpawner spawner = GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>();
        GameObject enemy = UnityEngine.Object.Instantiate(spawner.enemyPrefabs[kind], new Vector3(x, y), Quaternion.identity);
        if (!think)
        {
            // Zero speed and zero shoot range keep the enemy still and silent.
            global::Arena.Set(enemy.GetComponent<EnemyMovementController>(), "moveSpeed", 0f);
            global::Arena.Set(enemy.GetComponent<EnemyBasicAttackController>(), "shootRange", 0f);
        }
        // Instantiate alone leaves the object local to the server; Spawn makes it networked.
        NetworkServer.Spawn(enemy);
        return enemy.GetComponent<EnemyHealth>();
    }

    // An enemy projectile flying from x, y at the given velocity, spawned as an enemy's would be.
    public static GameObject EnemyBolt(float x, float y, float xDir, float yDir)
    {
        GameObject prefab = GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>().enemyPrefabs[0]
            .GetComponent<EnemyBasicAttackController>().basicAttackPrefab;
        GameObject bolt = UnityEngine.Object.Instantiate(prefab, new Vector3(x, y), Quaternion.identity);
        // Direction is set before Spawn so the bolt is spawned already moving.
        bolt.GetComponent<BasicEnemyProjectile>().xDir = xDir;
        bolt.GetComponent<BasicEnemyProjectile>().yDir = yDir;
        NetworkServer.Spawn(bolt);
        return bolt;
    }

    public static T Field<T>(object obj, string name)
    {
        // Reads a serialized field by name, private ones too; a wrong type parameter throws on the
        // cast.
        return (T)global::Arena.SerializedField(obj, name).GetValue(obj);
    }

    public static GameObject[] Named(string name)
    {
        return Engine.Scene.Where(o => o.name == name).ToArray();
    }

    public static Color ColorOf(GameObject obj)
    {
        return obj.GetComponent<SpriteRenderer>().color;
    }
}
