/*
 * Spawns numberOfEnemies networked enemies on the server, one at a time, at random spawn points.
 * SpawnEnemies can also be triggered by pressing M on the server, and it starts the list coroutine
 * unless enemiesSpawning shows a batch is already in progress. Each enemy is instantiated locally
 * and then passed to NetworkServer.Spawn so that clients receive it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class EnemySpawner : NetworkBehaviour
{

    public GameObject enemyPrefab;
    public GameObject[] enemyPrefabs;
    public GameObject[] spawnPosition;
    public int numberOfEnemies = 10;
    bool enemiesSpawning;

    void Update()
    {
        if (isServer)
        {
            if (Input.GetKeyDown("m"))
            {
                SpawnEnemies();
            }
        }
    }

    public void SpawnEnemies()
    {
        if (!isServer)
        {
            return;
        }

        if (!enemiesSpawning)
        {
            StartCoroutine(SpawnEnemiesListCR(0.333f));
        }
    }

    IEnumerator SpawnEnemiesCR(float waitTime)
    {
        int spawned = 0;
        enemiesSpawning = true;
        while (spawned < numberOfEnemies)
        {
            yield return new WaitForSeconds(waitTime);

            int spawnPos = Random.Range(0, spawnPosition.Length);

            // Random.Range with ints excludes the upper bound, so every index is valid for a
            // non-empty array. The offset scatters the enemy within 0.5 units of the spawn point.
            Vector3 newEnemyPos = spawnPosition[spawnPos].transform.position + (Vector3)(Random.insideUnitCircle * 0.5f);
            Quaternion newEnemyRot = enemyPrefab.transform.rotation;

            GameObject newEnemy = Instantiate(enemyPrefab, newEnemyPos, newEnemyRot);

            NetworkServer.Spawn(newEnemy);
            spawned++;

            if (spawned == numberOfEnemies)
            {
                enemiesSpawning = false;
            }
        }
    }

    IEnumerator SpawnEnemiesListCR(float waitTime)
    {
        // prefabIndex alternates 0, 1, 0, and so on, so enemyPrefabs needs at least two entries.
        // With 10 enemies, five of each are spawned, starting with index 0.
        int prefabIndex = 0;
        int spawned = 0;
        enemiesSpawning = true;
        while (spawned < numberOfEnemies)
        {
            yield return new WaitForSeconds(waitTime);

            int spawnPos = Random.Range(0, spawnPosition.Length);

            Vector3 newEnemyPos = spawnPosition[spawnPos].transform.position + (Vector3)(Random.insideUnitCircle * 0.5f);
            // The rotation comes from enemyPrefab, not from the list entry being instantiated.
            Quaternion newEnemyRot = enemyPrefab.transform.rotation;

            GameObject newEnemy = Instantiate(enemyPrefabs[prefabIndex], newEnemyPos, newEnemyRot);
            NetworkServer.Spawn(newEnemy);
            spawned++;

            if (spawned == numberOfEnemies)
            {
                enemiesSpawning = false;
            }

            if (prefabIndex == 0)
            {
                prefabIndex = 1;
            }
            else
            {
                prefabIndex = 0;
            }
        }
    }
}
