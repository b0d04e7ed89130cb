/*
 * Server-side spawner. Every spawnInterval seconds, if any collider on playerLayer is within
 * playerCheckRadius, it drops destroyed enemies from its list and spawns a random prefab within
 * spawnRadius, unless maxEnemies are still alive. With Spawnunefois set, it spawns at most once
 * and records this in aspawn.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System.Collections;

public class EnemySpawner : NetworkBehaviour
{
    [SerializeField] private GameObject[] enemyPrefabs;
    [SerializeField] private float spawnInterval = 15f;
    [SerializeField] private int maxEnemies = 5;
    [SerializeField] private bool Spawnunefois = false;
    [SerializeField] private bool aspawn = false;
    [SerializeField] private float spawnRadius = 1f;
    [SerializeField] private float playerCheckRadius = 10f;
    [SerializeField] private LayerMask playerLayer;

    private List<GameObject> spawnedEnemies = new List<GameObject>();

    public override void OnStartServer()
    {
        StartCoroutine(SpawnerLoop());
    }

    IEnumerator SpawnerLoop()
    {
        while (true)
        {
            // The wait comes before the first check, so nothing spawns until one full interval has
            // passed.
            yield return new WaitForSeconds(spawnInterval);

            if (!PlayerNearby()) continue;

            CleanupDeadEnemies();

            // After cleanup, the count holds only enemies that still exist, so kills free up
            // slots.
            if (spawnedEnemies.Count >= maxEnemies) continue;

            SpawnEnemy();
        }
    }

    bool PlayerNearby()
    {
        return Physics2D.OverlapCircleAll(transform.position, playerCheckRadius, playerLayer).Length > 0;
    }

    void SpawnEnemy()
{
    if (Spawnunefois)
    {
        // aspawn is serialized, so if it is already true in the inspector, a one-time spawner
        // never spawns.
        if (aspawn)
        {
            return;
        }
        else
        {
            if (enemyPrefabs.Length == 0 ) return;

            GameObject enemyToSpawn = enemyPrefabs[Random.Range(0, enemyPrefabs.Length)];
            // insideUnitCircle gives a point within radius 1; with spawnRadius 1.5, enemies land
            // up to 1.5 units from the spawner.
            Vector3 spawnPos = transform.position + (Vector3)(Random.insideUnitCircle * spawnRadius);
            GameObject enemy = Instantiate(enemyToSpawn, spawnPos, Quaternion.identity);
            NetworkServer.Spawn(enemy);
            spawnedEnemies.Add(enemy);
            aspawn = true;
        }
    }
    else
    {
        if (enemyPrefabs.Length == 0) 
        {
            return;
        }
        else
        {
            GameObject enemyToSpawn = enemyPrefabs[Random.Range(0, enemyPrefabs.Length)];
            Vector3 spawnPos = transform.position + (Vector3)(Random.insideUnitCircle * spawnRadius);
            GameObject enemy = Instantiate(enemyToSpawn, spawnPos, Quaternion.identity);
            NetworkServer.Spawn(enemy);
            spawnedEnemies.Add(enemy);
        }
    }
}

    void CleanupDeadEnemies()
    {
        // Destroyed Unity objects compare equal to null, so this removes enemies that have been
        // killed.
        spawnedEnemies.RemoveAll(e => e == null);
    }
}
