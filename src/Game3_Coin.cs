/*
 * Cycles the renderer's main texture through textures, one step every updateTime seconds, wrapping
 * to the first after the last.
 */
using UnityEngine;

public class Game3_Coin : MonoBehaviour
{
	public Texture2D[] textures;
	
	public float updateTime = 0.2f;
	float tmpUpdateTime;
	int index;
	
	void Update()
	{
		if (tmpUpdateTime >= updateTime)
		{
			index++;
			if (index == textures.Length)
			{
				index = 0;
			}
			renderer.material.mainTexture = textures[index];
			tmpUpdateTime = 0.0f;
		}
		else
		{
			tmpUpdateTime += 1.0f * Time.deltaTime;
		}
	}
}
