/*
 * Moves a plane horizontally by moveSpeed times dir, mirroring its x scale by dir to face that
 * way. After a random start delay, it drops spawnObject at spawnPosition every spawnTime seconds
 * until spawnCount reaches zero, and it destroys itself beyond x = ±50.
 */
using UnityEngine;

public class Game4_Plane : MonoBehaviour
{	
	[HideInInspector]
	public int dir;
	public float moveSpeed;
	
	public Transform spawnPosition;
	public float spawnTime;
	public float spwanDelay;
	float tmpSpawnTime;
	public int spawnCount;
	public GameObject spawnObject;
	
	void Start()
	{
		transform.localScale = new Vector3(transform.localScale.x * dir, transform.localScale.y, transform.localScale.z);
		
		// Random.Range(10, 60) returns 10 to 59, so the delay is 1.0 to 5.9 seconds, replacing any
		// inspector value.
		spwanDelay = 0.1f * Random.Range(10, 60);
	}
	
	void Update()
	{
		transform.position += new Vector3(moveSpeed * dir, 0.0f, 0.0f) * Time.deltaTime;
		
		if (spawnCount > 0)
		{
			if (spwanDelay <= 0.0f)
			{
				if (tmpSpawnTime >= spawnTime)
				{
					Instantiate(spawnObject, spawnPosition.position, Quaternion.identity);
					spawnCount--;
					tmpSpawnTime = 0.0f;
				}
				else
				{
					tmpSpawnTime += 1.0f * Time.deltaTime;
				}
			}
			else
			{
				spwanDelay -= 1.0f * Time.deltaTime;
			}
		}
		
		if (transform.position.x < -50)
		{
			Destroy(gameObject);
		}
		else
		{
			if (transform.position.x > 50)
			{
				Destroy(gameObject);
			}
		}
	}
}
