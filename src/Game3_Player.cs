/*
 * Controls a player that climbs while a single touch or Space is held and sinks otherwise, tilting
 * to match. Start freezes time, and the first input unfreezes it. Trigger contacts decide the
 * rest: coins add score, while anything else spawns an explosion and hides the player, after which
 * OnGUI offers a restart.
 */
using UnityEngine;

public class Game3_Player : MonoBehaviour
{
	public GUISkin skin;
	
	public float upAndDownSpeed = 5.0f;
	
	Vector2 dir;
	
	public Texture2D playerUpTex;
	public Texture2D playerDownTex;
	
	public bool dead;
	
	public GameObject explosionPrefab;
	
	public AudioClip coinSound;
	
	public bool needToStartGame = true;
	
	void Start()
	{
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// With timeScale 0, Time.deltaTime is 0, so this object's movement and other
		// deltaTime-driven timers stand still until the first input.
		Time.timeScale = 0;
	}
	
	void Update()
	{	
		if (needToStartGame)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				int fingerCount = Input.touchCount;
        		if (fingerCount == 1)
        		{
					needToStartGame = false;
					Time.timeScale = 1;
        		}
			}
			else
			{
				if (Input.GetKey(KeyCode.Space))
				{
					needToStartGame = false;
					Time.timeScale = 1;
				}
			}
		}
		
		bool goUp = false;
		
		if (Application.platform == RuntimePlatform.Android)
		{
			int fingerCount = Input.touchCount;
        	// Only exactly one touch climbs; two or more count as released.
        	if (fingerCount == 1)
        	{
				goUp = true;
        	}
		}
		else
		{
			if (Input.GetKey(KeyCode.Space))
			{
				goUp = true;
			}
		}
			
		if (goUp)
		{			
			// Tests a point 0.6 units above the player in screen space, so climbing stops once
			// that point passes the top of the screen.
			Vector2 pointPos = Camera.main.WorldToScreenPoint(transform.position + new Vector3(0.0f, 0.6f, 0.0f));
            if (pointPos.y > Screen.height)
			{
				dir.y = 0;
			}
			else
			{
				dir.y = upAndDownSpeed;
			}
        }
		else
		{
			dir.y = -upAndDownSpeed;
		}
		
		transform.position += new Vector3(0.0f, dir.y, 0.0f) * Time.deltaTime;
		
		if (dir.y > 0)
		{
			renderer.material.mainTexture = playerUpTex;
			// The z angle stays roughly between 268 and 273 degrees. It turns at 30 degrees per
			// second toward 273 while climbing and toward 268 while sinking, and eases back to 270
			// at 40 degrees per second when held at the top.
			if (transform.eulerAngles.z < 273)
			{
				transform.eulerAngles += new Vector3(0.0f, 0.0f, 30.0f) * Time.deltaTime;
			}
		}
		else
		{
			if (dir.y < 0)
			{
				renderer.material.mainTexture = playerDownTex;
				if (transform.eulerAngles.z > 268)
				{
					transform.eulerAngles -= new Vector3(0.0f, 0.0f, 30.0f) * Time.deltaTime;
				}
			}
			else
			{
				if (transform.eulerAngles.z > 270)
				{
					transform.eulerAngles -= new Vector3(0.0f, 0.0f, 40.0f) * Time.deltaTime;
				}
			}
		}
	}
	
	void OnGUI()
	{
		
		GUI.skin = skin;
		
		if (dead)
		{
			GUI.Label(new Rect(5, 5, Screen.width, 20), "Score: " + score.ToString());
			if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height / 2, 100, 30), "Try Again"))
			{
				
				Application.LoadLevel(Application.loadedLevel);
			}
		}
		else
		{
			if (needToStartGame)
			{
				if (Application.platform == RuntimePlatform.Android)
				{
					GUI.Label(new Rect(Screen.width / 2 - 80, Screen.height / 2, 100, 100), "Tap to start game");
				}
				else
				{
					GUI.Label(new Rect(Screen.width / 2 - 80, Screen.height / 2, 100, 100), "Spress space to start game");
				}
			}
			else
			{
				GUI.Label(new Rect(5, 5, Screen.width, 20), "Score: " + score.ToString());
			}
		}
	}

	
	int score = 0;
	void OnTriggerEnter (Collider hit)
	{		
		if (hit.tag == "Coin")
		{
			Destroy(hit.gameObject);
			score += 10;
			audio.PlayOneShot(coinSound);
		}
		else
		{
			// Any trigger without the Coin tag is fatal, and the collider is disabled so no
			// further contact repeats it.
			Instantiate(explosionPrefab, transform.position, Quaternion.identity);
			dead = true;
			renderer.enabled = false;
			collider.enabled = false;
			foreach(Transform child in transform) 
			{
				child.renderer.enabled = false;
			}
		}
	}
}
