// Stand-in for the game's monster spawning: a wave every few hours fills the free vents, and
// each vent lets its monster out an hour later.
using System.Collections.Generic;
using Unity.Netcode;

public class RoundManager
{
    public int currentHour;
    public int hourTimeBetweenEnemySpawnBatches = 2;
    public int currentEnemySpawnIndex;
    public List<int> enemySpawnTimes = new List<int>();
    public EnemyVent[] allEnemyVents = { new EnemyVent(), new EnemyVent() };
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public float currentEnemyPower;

    public RoundManager()
    {
        Instance = this;
    }

    public static RoundManager Instance { get; private set; }

    public void StartDay()
    {
        currentHour = currentEnemySpawnIndex = 0;
        currentEnemyPower = 0f;
        enemySpawnTimes.Clear();
        SpawnedEnemies.Clear();
        foreach (EnemyVent vent in allEnemyVents) vent.occupied = false;
    }

    public void SpawnWaves(TimeOfDay tod, SelectableLevel level)
    {
        while (tod.hour >= currentHour)
        {
            currentHour += hourTimeBetweenEnemySpawnBatches;
            foreach (EnemyVent vent in allEnemyVents)
            {
                if (vent.occupied || currentEnemyPower >= level.maxEnemyPowerCount) continue;
                vent.occupied = true;
                // The game picks each vent's monster and spawn time at random and weighs power by
                // monster type; this stub always waits one hour and counts one power a vent.
                vent.spawnTime = tod.currentDayTime + tod.lengthOfHours;
                enemySpawnTimes.Add((int)vent.spawnTime);
                currentEnemyPower += 1f;
            }
        }
        foreach (EnemyVent vent in allEnemyVents)
        {
            if (!vent.occupied || tod.currentDayTime < vent.spawnTime) continue;
            vent.occupied = false;
            currentEnemySpawnIndex++;
            SpawnedEnemies.Add(new EnemyAI());
        }
    }

    public void DespawnEnemyOnServer(NetworkObject enemyNetworkObject)
    {
        SpawnedEnemies.RemoveAll(enemy => enemy.NetworkObject == enemyNetworkObject);
    }
}

public class EnemyVent
{
    public float spawnTime;
    public bool occupied;
    public int enemyTypeIndex;

    public void SyncVentSpawnTimeClientRpc(int time, int enemyIndex)
    {
        spawnTime = time;
        enemyTypeIndex = enemyIndex;
    }
}

public class EnemyAI : NetworkBehaviour
{
    public bool isEnemyDead;
}
