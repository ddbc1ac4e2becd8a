/*
 * Plays a one-shot flipbook on the renderer's material, advancing a frame every updateTexTime
 * seconds and destroying its own game object after the last frame.
 */
using UnityEngine;

public class Game3_Explosion : MonoBehaviour
{
	public float updateTexTime;
	private float tmpUpdateTexTime;
	private int showTex = 0;
	
	public Texture2D[] tex;
	
	void Update()
	{
		if (tmpUpdateTexTime > updateTexTime)
		{
			tmpUpdateTexTime = 0.0f;
			
			showTex++;
			if (showTex >= tex.Length)
			{
				Destroy(gameObject);
				return;
			}
			else
			{
				renderer.material.mainTexture = tex[showTex];
			}
		}
		else
		{
			tmpUpdateTexTime += 1.0f * Time.deltaTime;
		}
	}
}
