/*
 * Spawns obstacles and coins on two independent timers. Whenever a timer reaches its interval, it
 * resets and instantiates a random prefab from its list at a randomly chosen spawn transform,
 * unrotated.
 */
using UnityEngine;

public class Game3_GenerateLevel : MonoBehaviour
{
	public GameObject[] objects;
	public Transform[] objectsSpawnPosition;
	
	public GameObject[] coins;
	public Transform[] coinsSpawnPosition;
	
	public float objectsSpawnTime = 1.0f;
	private float tmpObjectsSpawnTime;
	
	public float coinsSpawnTime = 1.0f;
	private float tmpCoinsSpawnTime;

	void Update()
	{
		// The frame that fires adds no delta time and any overshoot is dropped, so each interval
		// lasts slightly longer than the setting.
		if (tmpObjectsSpawnTime >= objectsSpawnTime)
		{
			tmpObjectsSpawnTime = 0.0f;
			
			SpawnObject();
		}
		else
		{
			tmpObjectsSpawnTime += 1.0f * Time.deltaTime;
		}

		if (tmpCoinsSpawnTime >= coinsSpawnTime)
		{
			tmpCoinsSpawnTime = 0.0f;
			
			SpawnCoin();
		}
		else
		{
			tmpCoinsSpawnTime += 1.0f * Time.deltaTime;
		}
	}
	
	void SpawnObject()
	{
		GameObject obj = objects[Random.Range(0, objects.Length)];
		Instantiate(obj, objectsSpawnPosition[Random.Range(0, objectsSpawnPosition.Length)].position, Quaternion.identity);
	}
	
	void SpawnCoin()
	{
		GameObject obj = coins[Random.Range(0, coins.Length)];
		Instantiate(obj, coinsSpawnPosition[Random.Range(0, coinsSpawnPosition.Length)].position, Quaternion.identity);
	}
}
