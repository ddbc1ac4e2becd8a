// The host's part, which the engine and the scene files would do: it builds the levels in code,
// runs the frames, feeds input and prints what was drawn. Textures and sounds are blank
// placeholders named for what they stand for.
//   dotnet run --project example/Play -- LEVEL [android]
// then, on standard input: wait SECONDS, click X Y, down KEY, up KEY (space or escape), touch N, load LEVEL.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Scenes
{
	public const float FrameTime = 0.02f;

	/// <summary>Starts the program anew on the named level and runs its first frame.</summary>
	public static void Start(string level, bool android = false)
	{
		Host.Reset();
		Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer;
		Host.levels.Add(("Menu", () => { }));
		Host.levels.Add(("Game2", Game2));
		Host.levels.Add(("Game3", Game3));
		Host.levels.Add(("Game4", Game4));
		Host.Load(Host.levels.FindIndex(l => l.name == level));
		Run(0);
	}

	/// <summary>Runs the frames of the given seconds, at least one, and one more when a level was loaded last.</summary>
	public static void Run(float seconds)
	{
		bool loaded = false;
		for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0; i--)
		{
			loaded = Host.Frame(FrameTime);
		}
		if (loaded)
		{
			Host.Frame(FrameTime);
		}
	}

	static Texture2D Tex(string name) => new Texture2D { name = name };

	static Texture2D[] Frames(string name, int count) => Enumerable.Range(0, count).Select(i => Tex(name + i)).ToArray();

	static GameObject Sprite(string name, string texture, float x, float y)
	{
		GameObject o = new GameObject(name);
		o.AddComponent<Renderer>().material.mainTexture = Tex(texture);
		o.transform.position = new Vector3(x, y, 0);
		return o;
	}

	static void Game2()
	{
		Screen.width = 480;
		Screen.height = 800;
		GameObject board = new GameObject("Board");
		board.AddComponent<AudioSource>();
		Game2_Player player = board.AddComponent<Game2_Player>();
		player.skin = new GUISkin();
		player.gemSkin = new GUISkin();
		player.gems = Enumerable.Range(0, 6).Select(i => Tex(i.ToString())).ToArray();
		player.gemSound = new AudioClip { name = "gem" };
		player.cantMoveGemSound = new AudioClip { name = "cantMove" };
	}

	/// <summary>
	/// The player flies at x = -5; nothing moves the spawned objects, so coins appear on its path at
	/// the screen's top and obstacles at its bottom.
	/// </summary>
	static void Game3()
	{
		Screen.width = 800;
		Screen.height = 480;
		GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera>().orthographicSize = 5;
		camera.transform.position = new Vector3(0, 0, -10);

		GameObject explosion = Host.Prefab(Sprite("Explosion", "explosion0", 0, 0));
		Game3_Explosion flipbook = explosion.AddComponent<Game3_Explosion>();
		flipbook.updateTexTime = 0.1f;
		flipbook.tex = Frames("explosion", 4);

		GameObject player = Sprite("Player", "down", -5, 0);
		player.transform.eulerAngles = new Vector3(0, 0, 270);
		player.AddComponent<Collider>();
		player.AddComponent<AudioSource>();
		Transform flame = Sprite("Flame", "flame", 0, 0).transform;
		flame.parent = player.transform;
		flame.localPosition = new Vector3(-0.6f, 0, 0);
		Game3_Player script = player.AddComponent<Game3_Player>();
		script.skin = new GUISkin();
		script.playerUpTex = Tex("up");
		script.playerDownTex = Tex("down");
		script.explosionPrefab = explosion;
		script.coinSound = new AudioClip { name = "coin" };

		GameObject rock = Host.Prefab(Sprite("Rock", "rock", 0, 0));
		rock.AddComponent<Collider>();
		GameObject coin = Host.Prefab(Sprite("Coin", "coin0", 0, 0));
		coin.tag = "Coin";
		coin.AddComponent<Collider>();
		coin.AddComponent<Game3_Coin>().textures = Frames("coin", 4);

		Game3_GenerateLevel generator = new GameObject("Generator").AddComponent<Game3_GenerateLevel>();
		generator.objects = new[] { rock };
		generator.objectsSpawnPosition = new[] { new GameObject("Rock spawn").transform };
		generator.objectsSpawnPosition[0].position = new Vector3(-5, -4, 0);
		generator.objectsSpawnTime = 1.5f;
		generator.coins = new[] { coin };
		generator.coinsSpawnPosition = new[] { new GameObject("Coin spawn").transform };
		generator.coinsSpawnPosition[0].position = new Vector3(-5, 4.5f, 0);
	}

	static void Game4()
	{
		Screen.width = 800;
		Screen.height = 480;
		GameObject box = Host.Prefab(Sprite("Box", "box", 0, 0));
		Plane("Plane L", -40, 3, 1, box);
		Plane("Plane R", 40, 2, -1, box);
	}

	static void Plane(string name, float x, float y, int dir, GameObject drop)
	{
		GameObject plane = Sprite(name, "plane", x, y);
		plane.transform.localScale = new Vector3(2, 1, 1);
		GameObject hatch = new GameObject(name + " hatch");
		hatch.transform.parent = plane.transform;
		hatch.transform.localPosition = new Vector3(0, -1, 0);
		Game4_Plane script = plane.AddComponent<Game4_Plane>();
		script.dir = dir;
		script.moveSpeed = 10;
		script.spawnPosition = hatch.transform;
		script.spawnTime = 0.5f;
		script.spawnCount = 3;
		script.spawnObject = drop;
	}

	/// <summary>
	/// The level's name; the labels, boxes and text buttons; image buttons as a 10-row grid of their
	/// texture names, read down each column ([n] drawn gray, blank when drawn clear); the live objects,
	/// their textures and whether they are hidden or mirrored;
	/// and the sounds played since the last call.
	/// </summary>
	public static string Show()
	{
		StringBuilder s = new StringBuilder($"== {Host.levels[Application.loadedLevel].name} ==\n");
		foreach (Drawn d in GUI.drawn.Where(d => d.image == null))
		{
			s.Append($"{d.kind} \"{d.text}\" at {d.rect.x},{d.rect.y} size {d.rect.width}x{d.rect.height}\n");
		}
		Drawn[] images = GUI.drawn.Where(d => d.image != null).ToArray();
		for (int row = 0; row < 10 && images.Length > 0; row++)
		{
			s.Append(string.Concat(images.Where((d, i) => i % 10 == row).Select(d =>
				d.color == Color.clear ? "   " : d.color == Color.gray ? $"[{d.image.name}]" : $" {d.image.name} "))).Append('\n');
		}
		foreach (GameObject o in Host.objects)
		{
			Vector3 p = o.transform.position;
			Renderer r = o.GetComponent<Renderer>();
			string texture = r == null ? "" : (r.enabled ? " " : " hidden ") + r.material.mainTexture?.name;
			string mirrored = o.transform.localScale.x < 0 ? " mirrored" : "";
			s.Append(FormattableString.Invariant($"{o.name} ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}){texture}{mirrored}\n"));
		}
		AudioSource[] sources = Host.objects.Select(o => o.GetComponent<AudioSource>()).Where(a => a != null).ToArray();
		s.Append("sounds: " + string.Join(", ", sources.SelectMany(a => a.played).Select(c => c.name)) + "\n");
		foreach (AudioSource a in sources)
		{
			a.played.Clear();
		}
		return s.ToString();
	}
}

public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Start(args.Length > 0 ? args[0] : "Game2", args.Length > 1 && args[1] == "android");
		Console.Write(Scenes.Show());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			float seconds = 0;
			switch (w.FirstOrDefault())
			{
				case "wait":
					seconds = float.Parse(w[1], CultureInfo.InvariantCulture);
					break;
				case "click":
					GUI.click = new Vector2(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
					break;
				case "down":
					Input.Press(Enum.Parse<KeyCode>(w[1], true));
					break;
				case "up":
					Input.Release(Enum.Parse<KeyCode>(w[1], true));
					break;
				case "touch":
					Input.touchCount = int.Parse(w[1]);
					break;
				case "load":
					Application.LoadLevel(w[1]);
					break;
				default:
					Console.WriteLine("commands: wait SECONDS, click X Y, down KEY, up KEY, touch N, load LEVEL");
					continue;
			}
			Scenes.Run(seconds);
			Console.Write(Scenes.Show());
		}
	}
}
