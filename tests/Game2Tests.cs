using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's engine state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Reads what the last frame drew, and clicks it.</summary>
static class Drawing
{
	public static string[] Texts() => GUI.drawn.Select(d => d.text).Where(t => t != null).ToArray();

	public static void Click(Rect r)
	{
		// Clicks the centre of r, e.g. a 48-wide rect at x 100 is clicked at x 124. Run(0) runs
		// one frame, or two when the click loads a level, so GUI.drawn then shows the result.
		GUI.click = new Vector2(r.x + r.width / 2, r.y + r.height / 2);
		Scenes.Run(0);
	}

	/// <summary>
	/// The text must have been drawn in the last frame, or First throws.
	/// </summary>
	public static void Click(string text) => Click(GUI.drawn.First(d => d.text == text).rect);

	/// <summary>
	/// Nothing here clears the list, so it holds every clip since the object was built, unless
	/// Scenes.Show has cleared it.
	/// </summary>
	public static string[] Sounds(string objectName) =>
		Host.objects.First(o => o.name == objectName).GetComponent<AudioSource>().played.Select(c => c.name).ToArray();
}

public class Game2Tests
{
	/// <summary>The gem buttons, drawn down each column: index column * 10 + row.</summary>
	static Drawn[] Gems() => GUI.drawn.Where(d => d.image != null).ToArray();

	/// <summary>
	/// A gem drawn clear counts as 0, an empty cell; any other gem counts as its texture's name,
	/// one of the names 0 to 5 that Scenes.Game2 gives.
	/// </summary>
	static int[] Board() => Gems().Select(d => d.color == Color.clear ? 0 : int.Parse(d.image.name)).ToArray();

	static void Tap(int cell) => Drawing.Click(Gems()[cell].rect);

	/// <summary>The cells in a run of three or more, across (index + 10) or down (index + 1).</summary>
	static List<int> Runs(int[] board)
	{
		List<int> cells = new List<int>();
		for (int k = 0; k < 100; k++)
		{
			// k < 80 keeps k + 20 on the board, and k % 10 < 8 keeps a run down inside one column,
			// so cell 9 never joins cell 10.
			if (k < 80 && board[k] == board[k + 10] && board[k] == board[k + 20])
			{
				cells.AddRange(new[] { k, k + 10, k + 20 });
			}
			if (k % 10 < 8 && board[k] == board[k + 1] && board[k] == board[k + 2])
			{
				cells.AddRange(new[] { k, k + 1, k + 2 });
			}
		}
		// A run of four adds overlapping triples: across at 3, 13, 23, 33 gives 3, 13, 23 and 13,
		// 23, 33, which Distinct cuts to four cells. So a count of 3 means exactly one run of
		// three.
		return cells.Distinct().ToList();
	}

	/// <summary>Starts Game2 until its board has a swap of two different neighbours whose runs are wanted.</summary>
	static (int a, int b, int[] board) StartWithSwap(Func<List<int>, bool> wanted)
	{
		for (int tries = 0; tries < 1000; tries++)
		{
			Scenes.Start("Game2");
			int[] board = Board();
			for (int a = 0; a < 100; a++)
			{
				foreach (int b in new[] { a + 1, a + 10 })
				{
					// a % 10 < 9 stops a + 1 wrapping from the bottom of one column to the top of
					// the next, and equal gems are skipped because swapping them changes nothing.
					if (b < 100 && (b != a + 1 || a % 10 < 9) && board[a] != board[b])
					{
						int[] swapped = (int[])board.Clone();
						(swapped[a], swapped[b]) = (board[b], board[a]);
						if (wanted(Runs(swapped)))
						{
							return (a, b, board);
						}
					}
				}
			}
		}
		throw new InvalidOperationException("no board offered the swap");
	}

	[Fact]
	public void NewBoardIsFullWithoutRuns()
	{
		Scenes.Start("Game2");
		int[] board = Board();
		Assert.Equal(100, board.Length);
		Assert.All(board, gem => Assert.InRange(gem, 1, 5));
		Assert.Empty(Runs(board));
		Assert.Contains("Score: 0", Drawing.Texts());
		Assert.Contains("Time: 59", Drawing.Texts());
	}

	[Fact]
	public void TapSelectsDeselectsAndKeepsTheSelectionOnAFarTap()
	{
		Scenes.Start("Game2");
		int[] board = Board();
		// Cell 34 is column 3, row 4. Cell 45 is its diagonal and 54 is two columns over, so
		// neither tap is on a neighbour: the selection stays on 34 and nothing is swapped.
		Tap(34);
		Assert.Equal(Color.gray, Gems()[34].color);
		Tap(34);
		Assert.Equal(Color.white, Gems()[34].color);
		Tap(34);
		Tap(45);
		Tap(54);
		Scenes.Run(1);
		Assert.Equal(Color.gray, Gems()[34].color);
		Assert.Equal(board, Board());
	}

	[Fact]
	public void SwapMakingARunScoresRemovesAndRefills()
	{
		(int a, int b, _) = StartWithSwap(runs => runs.Count == 3);
		// These are each gem's resting y, used to measure how far it has dropped.
		float[] home = Gems().Select(g => g.rect.y).ToArray();
		Tap(a);
		Tap(b);
		Scenes.Run(0.6f);
		Assert.Contains("Score: 300", Drawing.Texts());
		Assert.Equal(new[] { "gem" }, Drawing.Sounds("Board"));
		int[] swapped = Board();
		// While they shrink, matched gems are drawn narrower than the full width of 48.
		int[] removed = Enumerable.Range(0, 100).Where(k => Gems()[k].rect.width < 48).ToArray();
		Assert.Equal(3, removed.Length);

		// The first frame with the board full again and nothing falling; a new run may be marked in it.
		bool emptied = false, fell = false;
		for (int frame = 0; frame < 200; frame++)
		{
			Scenes.Run(0);
			// Adding (width − 48) / 2 cancels the offset of a gem shrunk evenly about its centre:
			// a gem 40 wide drawn 4 below home counts as a drop of 0.
			float[] drops = Gems().Select((g, k) => g.rect.y - home[k] + (g.rect.width - 48) / 2).ToArray();
			emptied |= Board().Contains(0);
			fell |= drops.Any(d => d > 1);
			if (emptied && !Board().Contains(0) && drops.All(d => System.Math.Abs(d) < 0.01f))
			{
				break;
			}
		}
		Assert.True(fell);
		int[] after = Board();
		Assert.All(after, gem => Assert.InRange(gem, 1, 5));
		for (int column = 0; column < 10; column++)
		{
			// The survivors of a column keep their order at its bottom. If one cell of a column is
			// removed, the nine kept gems must fill rows 1 to 9.
			int[] kept = Enumerable.Range(column * 10, 10).Where(k => !removed.Contains(k)).Select(k => swapped[k]).ToArray();
			Assert.Equal(kept, after.Skip(column * 10 + 10 - kept.Length).Take(kept.Length));
		}
	}

	[Fact]
	public void TapsWhileMatchedGemsShrinkAreIgnored()
	{
		(int a, int b, _) = StartWithSwap(runs => runs.Count == 3);
		Tap(a);
		Tap(b);
		Scenes.Run(0.6f);
		int[] swapped = Board();
		// c and c + 1 are neighbours in one column, both full width, so neither is being removed,
		// and different, so swapping them would change the board.
		int c = Enumerable.Range(0, 99).First(k => k % 10 < 9 && Gems()[k].rect.width == 48 && Gems()[k + 1].rect.width == 48 && swapped[k] != swapped[k + 1]);
		Tap(c);
		Tap(c + 1);
		Scenes.Run(0.5f);
		Assert.Contains("Score: 300", Drawing.Texts());
		Assert.Equal(swapped, Board());
	}

	[Fact]
	public void SwapMakingNoRunGoesBack()
	{
		(int a, int b, int[] board) = StartWithSwap(runs => runs.Count == 0);
		Tap(a);
		Tap(b);
		// After 0.6 s the gems are still shown swapped; after the next 0.6 s they are back in
		// place.
		Scenes.Run(0.6f);
		Assert.NotEqual(board, Board());
		Assert.Equal(new[] { "cantMove" }, Drawing.Sounds("Board"));
		Scenes.Run(0.6f);
		Assert.Equal(board, Board());
		Assert.Contains("Score: 0", Drawing.Texts());
	}

	[Fact]
	public void SwapMakingARunThatEndsAtTheBottomRightCornerScores()
	{
		(int a, int b, _) = StartWithSwap(runs => runs.Count == 3 && runs.Contains(99));
		Tap(a);
		Tap(b);
		Scenes.Run(0.6f);
		Assert.Contains("Score: 300", Drawing.Texts());
		Assert.Equal(new[] { "gem" }, Drawing.Sounds("Board"));
	}

	[Fact]
	public void AfterAMinuteShowsTheScoreWithNewGameAndMenu()
	{
		Scenes.Start("Game2");
		// At 0.02 s a frame this is 3000 frames.
		Scenes.Run(60);
		Assert.Empty(Gems());
		Assert.Contains("Your score is 0", Drawing.Texts());
		Drawing.Click("New Game");
		Assert.Equal("Game2", Host.levels[Application.loadedLevel].name);
		Assert.Contains("Time: 59", Drawing.Texts());
		Scenes.Run(60);
		Drawing.Click("Menu");
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void EscapeOrMenuDuringPlayLoadsTheMenu()
	{
		Scenes.Start("Game2");
		// GetKeyDown holds only in the first frame after Press. Start, below, clears the key that
		// is still held.
		Input.Press(KeyCode.Escape);
		Scenes.Run(0);
		Assert.Equal(0, Application.loadedLevel);
		Scenes.Start("Game2");
		Drawing.Click("Menu");
		Assert.Equal(0, Application.loadedLevel);
	}
}
