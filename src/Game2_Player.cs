/*
 * Runs a timed match-three board. The player picks two cells that sit next to each other, and the
 * gems animate into each other's place. Every horizontal or vertical run of three or more equal
 * gems then shrinks away, scores, and is refilled by gems falling from above. Update advances one
 * animation stage per frame and locks input until every per-cell offset and size delta is back to
 * zero. Each finished stage hands on to the next: a swap ends in CheckGame, shrinking ends in
 * UpdateGame, and falling ends in CheckGame again once no cell is empty, so cascades repeat.
 */
using UnityEngine;

public class Game2_Player : MonoBehaviour
{
    public GUISkin skin;
	
	public GUISkin gemSkin;
	
	public Texture2D[] gems;
	
	public AudioClip gemSound;
	public AudioClip cantMoveGemSound;
	
	/// <summary>
	/// Board edge length. Every flat array is mapSize * mapSize long and indexed as x + y *
	/// mapSize, with y growing downward on screen.
	/// </summary>
	private int mapSize = 10;

	private float time;
	
	private bool gameOver;
	
	/// <summary>
	/// Gem type per cell: 1 to 5, or 0 for a cell emptied by a match and not yet refilled. The
	/// value indexes gems directly, so gems needs at least six entries, and entry 0 is drawn fully
	/// transparent.
	/// </summary>
	private int[] gameData;
	
	/// <summary>
	/// Per-cell pixel offset added when drawing. A nonzero y marks a cell falling toward the cell
	/// below, and x or y also move during a swap.
	/// </summary>
	private Vector2[] buttonPos;
	
	/// <summary>
	/// Per-cell size delta; a negative value marks a gem being shrunk away after a match, and
	/// input stays locked meanwhile.
	/// </summary>
	private float[] buttonSize;
	
	/// <summary>
	/// Recomputed every Update; ButtonCallback ignores clicks while it is false.
	/// </summary>
	bool canUseButtons = true;
	
	/// <summary>
	/// Indices of the first and second selected cells, where -1 means none.
	/// </summary>
	int fButton = -1;
	int sButton = -1;
	
	/// <summary>
	/// swapButtons runs the swap animation and removeButtons the shrinking of matched gems.
	/// returnButton marks a player swap that must be undone if it makes no match.
	/// </summary>
	bool swapButtons = false;
	bool removeButtons = false;
	bool returnButton = false;
	
	/// <summary>
	/// Cell width and height in pixels.
	/// </summary>
	float buttonNormalSize;
	
	int score = 0;
	
	void Start ()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// The upper bound of the int Random.Range is exclusive, so each cell gets 1 to 5.
		gameData = new int[mapSize * mapSize];
		for (int i = 0; i < mapSize; i++)
		{
			for (int j = 0; j < mapSize; j++)
			{
				gameData[j + i * mapSize] = Random.Range(1, 6);
			}
		}
		
		// Screen.width and mapSize are ints, so this divides before converting: a 725-pixel-wide
		// screen gives 72, not 72.5.
		buttonNormalSize = Screen.width / mapSize;
		buttonPos = new Vector2[mapSize * mapSize];
		buttonSize = new float[mapSize * mapSize];
		
		time = 60.0f;
	
		// Rerolls the random board until it starts with no ready-made run of three.
		CheckGameAndReplace();
	}
	
	void Update ()
	{
		
		// Counts down 60 seconds; at zero OnGUI shows only the final score.
		time -= 1.0f * Time.deltaTime;
		if (time <= 0)
		{
			gameOver = true;
		}
		
		// Only one animation stage advances per frame, in the order swap, shrink, fall.
		if (swapButtons)
		{
			SwapButtonsUpdate();
		}
		else
		{
			if (removeButtons)
			{
				ButtonSizeUpdate();
			}
			else
			{
				MoveButtonYUpdate();
			}
		}
		
		// Input stays locked while any cell is still offset or resizing, or while a swap runs.
		bool canUse = true;
		for (int i = 0; i < mapSize * mapSize; i++)
		{
			if (buttonPos[i].y != 0.0f || buttonSize[i] != 0.0f || swapButtons)
			{
				canUse = false;
			}
		}
		canUseButtons = canUse;
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.LoadLevel(0);
		}
	}
	
	void OnGUI()
	{
		GUI.skin = skin;
		
		if (gameOver)
		{
			GUI.Box(new Rect(-1, Screen.height / 2, Screen.width + 1, 60), "Your score is " + score.ToString());
			if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height / 2 + 28, 100, 25), "New Game"))
			{
				Application.LoadLevel(Application.loadedLevel);
			}
			
			if (GUI.Button(new Rect(Screen.width - 100, Screen.height - 30, 100, 30), "Menu"))
			{
				Application.LoadLevel("Menu");
			}
		}
		else
		{
			GUI.Label(new Rect(10, 10, Screen.height, Screen.width), "Score: " + score.ToString());
			
			GUI.Label(new Rect(Screen.width - 100, 10, Screen.height, Screen.width), "Time: " + ((int)time).ToString());
			
			for (int i = 0; i < mapSize; i++)
			{
				for (int j = 0; j < mapSize; j++)
				{
					GUI.skin = gemSkin;
					// Grays the selected cell only while it waits for a partner, not during the
					// swap animation.
					if (i + j * mapSize == fButton)
					{
						if (!swapButtons)
						{
							GUI.color = Color.gray;
						}
					}
					
					// Empty cells are drawn invisible but still exist as buttons.
					if (gameData[i + j * mapSize] == 0)
					{
						GUI.color = Color.clear;
					}
					
					float size = buttonSize[i + j * mapSize];
					Vector2 pos = buttonPos[i + j * mapSize];
					// The offset shifts the cell, and the size delta is split evenly on both sides
					// so the gem shrinks about its centre. With 72-pixel cells and a size of -10,
					// the rect is 62 wide and starts 5 pixels further right and down. The board is
					// centred vertically on the screen.
					if (GUI.Button(new Rect(i * buttonNormalSize + pos.x - size/2, Screen.height / 2 - buttonNormalSize * mapSize / 2f + j * buttonNormalSize + pos.y - size/2, buttonNormalSize + size, buttonNormalSize + size), gems[gameData[i + j * mapSize]]))
					{
						ButtonCallback(i + j * mapSize);
					}
					
					GUI.color = Color.white;
				}
			}
			
			GUI.skin = skin;
			if (GUI.Button(new Rect(Screen.width - 100, Screen.height - 30, 100, 30), "Menu"))
			{
				Application.LoadLevel("Menu");
			}
		}
	}
    
	/// <summary>
	/// Scans every row, then every column, for runs of three or more equal gems. Each cell in a run
	/// adds 100 to score and gets a size delta of -0.1, which starts its shrink, so a cell in both
	/// a row and a column run scores twice.
	/// </summary>
	void CheckGame()
	{
		int runGem = 0;
		int pos = 0;
		int lastCheckPos = 0;
				
		for (int i = 0; i < mapSize; i++)
		{
			runGem = 0;
			for (int j = 0; j <= mapSize; j++)
			{
				// j == mapSize reads no cell: it ends the row, closing a run that reaches its end.
				int cell = j < mapSize ? gameData[j + i * mapSize] : -1;
				
				// Row runs are tracked with flat indices, so pos..lastCheckPos spans one
				// contiguous run within the row.
				if (cell == runGem)
				{
					lastCheckPos = j + i * mapSize;
				}
				else
				{
					// pos is the run's first index and lastCheckPos its last matched one. A
					// one-cell run leaves lastCheckPos behind pos, so its length is never above 2.
					// A run at flat indices 13, 14, 15 gives 15 + 1 - 13 = 3.
					if (lastCheckPos + 1 - pos > 2)
					{
						for (int k = pos; k < lastCheckPos + 1; k++)
						{
							score += 100;
							buttonSize[k] = -0.1f;
							removeButtons = true;
						}
					}
					pos = j + i * mapSize;
				
					runGem = cell;
				}
			}
		}
		
		runGem = 0;
		pos = 0;
		lastCheckPos = 0;
		
		int verticalCount = 0;
		
		for (int i = 0; i < mapSize; i++)
		{
			runGem = 0;
			for (int j = 0; j <= mapSize; j++)
			{
				// j == mapSize ends the column, as in the row pass.
				int cell = j < mapSize ? gameData[i + j * mapSize] : -1;
				
				if (cell == runGem)
				{
					// verticalCount counts only the cells after the first. A run of three gives 2,
					// and the removal loop marks verticalCount + 1 cells stepping down from pos.
					verticalCount++;
					lastCheckPos = i + j * mapSize;
				}
				else
				{
					if (verticalCount > 1)
					{
						for (int k = 0; k < verticalCount + 1; k++)
						{
							score += 100;
							buttonSize[pos + k * mapSize] = -0.1f;
							removeButtons = true;
						}
					}
					
					pos = i + j * mapSize;
				
					runGem = cell;
					verticalCount = 0;
				}
			}
		}
		
		
		if (removeButtons)
		{
			audio.PlayOneShot(gemSound);
			
			// A player swap that made a match keeps its result, and the selection is cleared.
			if (returnButton)
			{
				fButton = -1;
				sButton = -1;
				returnButton = false;
			}
		}
		else
		{
			
			// No match after a player swap: the two cells exchange roles and the swap animates
			// back. returnButton is cleared first, so the reverse pass ends without a further
			// revert.
			if (returnButton)
			{
				audio.PlayOneShot(cantMoveGemSound);
				
				int first = fButton;
				
				fButton = sButton;
				sButton = first;
				
				returnButton = false;
				
				swapButtons = true;
			}
		}
	}
	
	/// <summary>
	/// Marks each empty cell, and every cell above it in its column, as falling.
	/// </summary>
	void UpdateGame()
	{
		for (int i = 0; i < mapSize; i++)
		{
			for (int j = 0; j < mapSize; j++)
			{
				if (gameData[i + j * mapSize] == 0)
				{
					MoveButtonY(i + j * mapSize);
				}
			}
		}
	}
	
	void MoveButtonY(int _button)
	{
		for (int i = 0; i < mapSize; i++)
		{
			// Walks up the column from _button one row per step, skipping indices above the top
			// row.
			int tmpPos = _button - i * mapSize;
			if (tmpPos < 0 || tmpPos > mapSize * mapSize)
			{
				continue;
			}
			
			buttonPos[tmpPos].y = 0.1f;
		}
	}
	
	/// <summary>
	/// Advances every falling cell at 150 pixels per second. Once one has moved a full cell, it
	/// takes the gem from the cell above (or a new random gem in the top row) and its offset
	/// returns to zero.
	/// </summary>
	void MoveButtonYUpdate()
	{
		bool spawn = false;
		
		float moveSpeed = 150.0f * Time.deltaTime;
		
		// Writes go to a copy, so every cell reads its upper neighbour's value from before this
		// frame, whatever the loop order.
		int[] nextGameData = new int[mapSize * mapSize];
		for (int i = 0; i < mapSize * mapSize; i ++)
		{
			nextGameData[i] = gameData[i];
		}
		
		for (int i = (mapSize - 1); i > -1; i--)
		{
			for (int j = (mapSize - 1); j > -1; j--)
			{
				
				if (buttonPos[i + j * mapSize].y != 0)
				{
					if (buttonPos[i + j * mapSize].y >= buttonNormalSize)
					{
						int newPos = i + (j - 1) * mapSize;
						if (newPos < 0)
						{
							nextGameData[i] = Random.Range(1, 6);
						}
						else
						{
							nextGameData[i + j * mapSize] = gameData[newPos];
						}
						
						buttonPos[i + j * mapSize].y = 0;
						
						spawn = true;
					}
					else
					{
						buttonPos[i + j * mapSize].y += moveSpeed;
					}
				}
			}
		}
		
		for (int i = 0; i < mapSize * mapSize; i ++)
		{
			gameData[i] = nextGameData[i];
		}
		
		// After any cell lands, falling is re-marked for the remaining empties. A full board is
		// checked again for cascade matches.
		if (spawn)
		{
			UpdateGame();
			bool check = true;
			for (int i = 0; i < mapSize * mapSize; i ++)
			{
				if (gameData[i] == 0)
				{
					check = false;
				}
			}
			if (check)
			{
				CheckGame();
			}
		}
	}
	
	/// <summary>
	/// Moves the first cell toward the second at 100 pixels per second and mirrors the second,
	/// choosing the axis from their columns and rows.
	/// </summary>
	void SwapButtonsUpdate()
	{
		if (swapButtons)
		{
				
			int firstButtonYPos = fButton / mapSize;
			int firstButtonXPos = fButton - firstButtonYPos * mapSize;
			
			int secondButtonYPos = sButton / mapSize;
			int secondButtonXPos = sButton - secondButtonYPos * mapSize;
			
			if (firstButtonXPos < secondButtonXPos)
			{
				buttonPos[fButton].x += 100.0f * Time.deltaTime;
				buttonPos[sButton].x = -buttonPos[fButton].x;
			}
			else
			{
				if (firstButtonXPos > secondButtonXPos)
				{
					buttonPos[fButton].x -= 100.0f * Time.deltaTime;
					buttonPos[sButton].x = -buttonPos[fButton].x;
				}
				else
				{
					if (firstButtonYPos < secondButtonYPos)
					{
						buttonPos[fButton].y += 100.0f * Time.deltaTime;
						buttonPos[sButton].y = -buttonPos[fButton].y;
					}
					else
					{
						if (firstButtonYPos > secondButtonYPos)
						{
							buttonPos[fButton].y -= 100.0f * Time.deltaTime;
							buttonPos[sButton].y = -buttonPos[fButton].y;
						}
					}
				}
			}
			
			// Once the first cell has travelled more than one cell width, the gems are exchanged
			// and the offsets cleared. With returnButton set, the selection is kept so CheckGame
			// can send the pair back.
			if (buttonPos[fButton].x > buttonNormalSize || buttonPos[fButton].y > buttonNormalSize || buttonPos[fButton].x < -buttonNormalSize || buttonPos[fButton].y < -buttonNormalSize)
			{
				buttonPos[fButton].x = 0;
				buttonPos[sButton].x = 0;
				
				buttonPos[fButton].y = 0;
				buttonPos[sButton].y = 0;
				
				int firstGem = gameData[fButton];
				
				gameData[fButton] = gameData[sButton];
				gameData[sButton] = firstGem;
				
				if (!returnButton)
				{
					fButton = -1;
					sButton = -1;
				}
				
				swapButtons = false;
				
				CheckGame();
			}
		}
	}
	
	/// <summary>
	/// Pushes every nonzero size delta further negative at 50 pixels per second. A cell within 5
	/// pixels of vanishing is emptied, and falling begins.
	/// </summary>
	void ButtonSizeUpdate()
	{
		bool spawn = false;
		
		float moveSpeed = 50.0f * Time.deltaTime;
		
		for (int i = 0; i < mapSize; i++)
		{
			for (int j = 0; j < mapSize; j++)
			{
				if (buttonSize[i + j * mapSize] != 0)
				{	
					// With 72-pixel cells, a gem is emptied once its delta reaches -67.
					if (buttonSize[i + j * mapSize] <= -buttonNormalSize + 5)
					{
						buttonSize[i + j * mapSize] = 0;
						gameData[i + j * mapSize] = 0;
						spawn = true;
					}
					else
					{
						buttonSize[i + j * mapSize] -= moveSpeed;
					}
				}
			}
		}
		
		// All matched cells start at -0.1 in the same CheckGame call and shrink at one rate, so
		// they finish in the same frame.
		if (spawn)
		{
			removeButtons = false;
			UpdateGame();
		}
	}
	
	/// <summary>
	/// A first click selects a cell, and clicking it again deselects it. A click on a cell one step
	/// left, right, up or down starts a swap; any other second click is ignored and keeps the first
	/// selection.
	/// </summary>
	void ButtonCallback(int _button)
	{
		if (!canUseButtons)
		{
			return;
		}
		
		// Blocks further clicks until the next Update recomputes the lock.
		canUseButtons = false;
		if (fButton == -1)
		{
			fButton = _button;
		}
		else
		{
			if (fButton == _button)
			{
				fButton = -1;
			}
			else
			{
				bool swap = false;
				
				int firstButtonYPos = fButton / mapSize;
				int firstButtonXPos = fButton - firstButtonYPos * mapSize;
				
				int secondButtonYPos = _button / mapSize;
				int secondButtonXPos = _button - secondButtonYPos * mapSize;
				if (firstButtonXPos < secondButtonXPos)
				{
					if ((secondButtonXPos - firstButtonXPos) == 1 && firstButtonYPos == secondButtonYPos)
					{
						swap = true;
					}
				}
				else if (firstButtonXPos > secondButtonXPos)
				{
					if ((firstButtonXPos - secondButtonXPos) == 1 && firstButtonYPos == secondButtonYPos)
					{
						swap = true;
					}
				}
				else if (firstButtonYPos < secondButtonYPos)
				{
					if ((secondButtonYPos - firstButtonYPos) == 1 && firstButtonXPos == secondButtonXPos)
					{
						swap = true;
					}
				}
				else if (firstButtonYPos > secondButtonYPos)
				{
					if ((firstButtonYPos - secondButtonYPos) == 1 && firstButtonXPos == secondButtonXPos)
					{ 
						swap = true;
					}
				}
				
				
				if (swap)
				{					
					sButton = _button;
					returnButton = true;
					swapButtons = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Rerolls each cell that completes a run of three with the two cells to its left or the two
	/// above it. The whole pass repeats until one pass changes nothing.
	/// </summary>
	void CheckGameAndReplace()
	{
		bool check = false;
		int leftGem = 0;
		int twoLeftGem = 0;
		for (int i = 0; i < mapSize; i++)
		{
			leftGem = 0;
			twoLeftGem = 0;
			for (int j = 0; j < mapSize; j++)
			{
				int aboveButton = j + (i - 1) * mapSize;
				int twoAboveButton = j + (i - 2) * mapSize;
				int gem = gameData[j + i * mapSize];
				
				// leftGem and twoLeftGem start each row at 0, which matches no gem.
				if (twoLeftGem == leftGem && leftGem == gem)
				{
					gameData[j + i * mapSize] = Random.Range(1, 6);
					check = true;
				}
				else
				{
					// Rows 0 and 1 lack two cells above, so their negative indices are skipped.
					if (!(aboveButton < 0 || aboveButton > mapSize * mapSize))
					{
						if (!(twoAboveButton < 0 || twoAboveButton > mapSize * mapSize))
						{
							if (gameData[twoAboveButton] == gameData[aboveButton] && gameData[aboveButton] == gem)
							{
								gameData[j + i * mapSize] = Random.Range(1, 6);
								check = true;	
							}
						}
					}
				}
				
				twoLeftGem = leftGem;
				leftGem = gem;
			}
		}
		
		if (check)
		{
			CheckGameAndReplace();
		}
	}
}
