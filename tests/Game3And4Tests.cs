/*
 * Checks the Game3 flyer and the Game4 planes by holding keys, advancing frames and reading live
 * objects by name. Spawned copies carry the "(Clone)" names that Instantiate gives. At 0.02 s a
 * frame, Run(1) is 50 frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class Game3And4Tests
{
	/// <summary>
	/// Prefabs and destroyed objects are removed from Host.objects, so this finds only live level
	/// objects, or null.
	/// </summary>
	static GameObject Find(string name) => Host.objects.FirstOrDefault(o => o.name == name);

	static GameObject[] All(string name) => Host.objects.Where(o => o.name == name).ToArray();

	static Transform Player => Find("Player").transform;

	static string Texture(GameObject o) => o.GetComponent<Renderer>().material.mainTexture.name;

	/// <summary>Starts Game3 with one frame of space, then lets the player fall away from the spawn points.</summary>
	static void StartAndFall()
	{
		Scenes.Start("Game3");
		Input.Press(KeyCode.Space);
		// One frame of space starts the game, and releasing the key before the next frame leaves
		// the player falling.
		Scenes.Run(0);
		Input.Release(KeyCode.Space);
	}

	[Fact]
	public void Game3WaitsFrozenUntilSpaceOrOneTouchOnAndroid()
	{
		Scenes.Start("Game3");
		Scenes.Run(1);
		Assert.Equal(new Vector3(-5, 0, 0), Player.position);
		Assert.Contains("Spress space to start game", Drawing.Texts());
		Input.Press(KeyCode.Space);
		Scenes.Run(0.2f);
		Assert.True(Player.position.y > 0);

		// Start resets input, so the space held above is gone. On Android a new press of space
		// must not start the game; only one touch does.
		Scenes.Start("Game3", android: true);
		Input.Press(KeyCode.Space);
		Scenes.Run(1);
		Assert.Equal(new Vector3(-5, 0, 0), Player.position);
		Assert.Contains("Tap to start game", Drawing.Texts());
		Input.touchCount = 1;
		Scenes.Run(0.2f);
		Assert.True(Player.position.y > 0);
	}

	[Fact]
	public void HoldingSpaceClimbsToTheTopAndReleasingFalls()
	{
		Scenes.Start("Game3");
		Input.Press(KeyCode.Space);
		Scenes.Run(0.5f);
		Assert.Equal("up", Texture(Player.gameObject));
		Scenes.Run(2);
		float top = Player.position.y;
		// The camera shows 5 units above its centre, and the climb stops just under that.
		Assert.InRange(top, 4.4f, 5);
		Scenes.Run(0.5f);
		Assert.Equal(top, Player.position.y);
		Input.Release(KeyCode.Space);
		Scenes.Run(0.2f);
		Assert.True(Player.position.y < top - 0.5f);
		Assert.Equal("down", Texture(Player.gameObject));
	}

	[Fact]
	public void MeetingACoinScoresTenAndTakesIt()
	{
		Scenes.Start("Game3");
		Input.Press(KeyCode.Space);
		// Holding space, the player reaches the coin spawn at y 4.5; touching the coin adds 10 and
		// removes the clone.
		Scenes.Run(1.2f);
		Assert.Contains("Score: 10", Drawing.Texts());
		Assert.Empty(All("Coin(Clone)"));
		Assert.Equal(new[] { "coin" }, Drawing.Sounds("Player"));
	}

	[Fact]
	public void MeetingAnObstacleExplodesAndTryAgainRestarts()
	{
		Scenes.Start("Game3");
		Input.Press(KeyCode.Space);
		Scenes.Run(1.6f);
		Input.Release(KeyCode.Space);
		// The player falls from near the top onto a rock at y −4. The loop allows at most 150
		// frames, which is 3 s.
		for (int frame = 0; frame < 150 && Find("Explosion(Clone)") == null; frame++)
		{
			Scenes.Run(0);
		}
		GameObject explosion = Find("Explosion(Clone)");
		Assert.False(Find("Player").GetComponent<Renderer>().enabled);
		Assert.False(Find("Flame").GetComponent<Renderer>().enabled);
		List<string> frames = new List<string>();
		// With updateTexTime at 0.1 s, each texture lasts five frames, so four take about 20 of
		// the 50. Distinct keeps the order each texture first appears, so the sequence is checked
		// too.
		for (int frame = 0; frame < 50 && explosion.live; frame++)
		{
			frames.Add(Texture(explosion));
			Scenes.Run(0);
		}
		Assert.False(explosion.live);
		Assert.Equal(new[] { "explosion0", "explosion1", "explosion2", "explosion3" }, frames.Distinct());

		Drawing.Click("Try Again");
		Assert.Equal(new Vector3(-5, 0, 0), Player.position);
		Assert.True(Find("Player").GetComponent<Renderer>().enabled);
		Assert.Contains("Spress space to start game", Drawing.Texts());
	}

	[Fact]
	public void GeneratorSpawnsOnEachTimerAndCoinsLoopTheirFrames()
	{
		StartAndFall();
		// One frame plus 60 makes 1.22 s, short of the rock timer's 1.5 s; the next 0.5 s passes
		// it.
		Scenes.Run(1.2f);
		Assert.Single(All("Coin(Clone)"));
		Assert.Empty(All("Rock(Clone)"));
		Scenes.Run(0.5f);
		Assert.Single(All("Rock(Clone)"));
		Scenes.Run(0.5f);
		Assert.Equal(2, All("Coin(Clone)").Length);
		// Nothing moves spawned objects, so each stays at its spawn point.
		Assert.All(All("Coin(Clone)"), c => Assert.Equal(new Vector3(-5, 4.5f, 0), c.transform.position));
		Assert.Equal(new Vector3(-5, -4, 0), Find("Rock(Clone)").transform.position);

		StartAndFall();
		Scenes.Run(1.1f);
		GameObject coin = Find("Coin(Clone)");
		List<string> frames = new List<string>();
		for (int frame = 0; frame < 50; frame++)
		{
			frames.Add(Texture(coin));
			Scenes.Run(0);
		}
		// Collapsing repeated frames leaves the order of changes; coin0 after coin3 shows the
		// animation loops.
		Assert.Equal(new[] { "coin0", "coin1", "coin2", "coin3", "coin0" }, frames.Where((f, i) => i == 0 || f != frames[i - 1]));
	}

	[Fact]
	public void Game4PlanesFlyMirroredDropAndLeave()
	{
		Scenes.Start("Game4");
		Transform left = Find("Plane L").transform, right = Find("Plane R").transform;
		Assert.Equal(2, left.localScale.x);
		// The right plane, built with dir −1, has its x scale of 2 negated.
		Assert.Equal(-2, right.localScale.x);
		Scenes.Run(1);
		// Starting 40 from the centre at speed 10, each plane is about 30 out after 1 s.
		Assert.InRange(left.position.x, -30.5f, -29.5f);
		Assert.InRange(right.position.x, 29.5f, 30.5f);
		Assert.Empty(All("Box(Clone)"));
		Scenes.Run(7.5f);
		// The hatch sits 1 below its plane, and child positions add without scale. So boxes from
		// the left plane at y 3 land at y 2, and those from the right plane at y 2 land at y 1.
		Assert.Equal(3, All("Box(Clone)").Count(b => b.transform.position.y == left.position.y - 1));
		Assert.Equal(3, All("Box(Clone)").Count(b => b.transform.position.y == right.position.y - 1));
		Scenes.Run(1);
		Assert.False(left.gameObject.live);
		Assert.False(right.gameObject.live);
		// Boxes are made without a parent, so destroying the planes leaves them.
		Assert.Equal(6, All("Box(Clone)").Length);
	}
}
