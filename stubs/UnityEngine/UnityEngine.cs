// A plain stand-in for the game engine, not the engine itself: only the types and members that the
// scripts in src/ and the example call, written from those callers. It draws nothing and plays no
// sound; GUI calls and played clips are remembered for the host to read, and Host runs the frame
// loop and the level list that the engine and the scene files would provide.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public record struct Vector2(float x, float y);

	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion();
	}

	public record struct Rect(float x, float y, float width, float height)
	{
		public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
	}

	public record struct Color(float r, float g, float b, float a)
	{
		public static Color white => new Color(1, 1, 1, 1);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
		public static Color clear => new Color(0, 0, 0, 0);
	}

	public enum KeyCode { Space, Escape }
	public enum ScreenOrientation { Portrait, LandscapeLeft }
	public enum RuntimePlatform { LinuxPlayer, Android }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public class HideInInspectorAttribute : Attribute { }

	public class Object
	{
		public string name { get; set; }

		public static void Destroy(GameObject gameObject) => gameObject.Remove();

		/// <summary>Clones original and its children into the running level.</summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = original.Clone(original.name + "(Clone)", null);
			copy.transform.position = position;
			copy.transform.eulerAngles = new Vector3();
			return copy;
		}
	}

	public class GUISkin : Object { }
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class AudioClip : Object { }

	public class Material
	{
		public Texture mainTexture;
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public readonly List<Component> components = new List<Component>();
		/// <summary>False for a prefab and once the object is destroyed; only live objects take part in frames.</summary>
		public bool live = true;

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Host.objects.Add(this);
		}

		public Transform transform => GetComponent<Transform>();

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		internal void Remove()
		{
			live = false;
			Host.objects.Remove(this);
			foreach (Transform child in transform)
			{
				child.gameObject.Remove();
			}
		}

		internal GameObject Clone(string cloneName, Transform parent)
		{
			GameObject copy = new GameObject(cloneName) { tag = tag };
			copy.components.Clear();
			foreach (Component component in components)
			{
				Component c = component.Copy();
				c.gameObject = copy;
				copy.components.Add(c);
			}
			copy.transform.parent = parent;
			foreach (Transform child in transform)
			{
				child.gameObject.Clone(child.gameObject.name, copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public Renderer renderer => gameObject.GetComponent<Renderer>();
		public Collider collider => gameObject.GetComponent<Collider>();
		public AudioSource audio => gameObject.GetComponent<AudioSource>();

		internal virtual Component Copy() => (Component)MemberwiseClone();
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
	}

	public class Transform : Component
	{
		List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 eulerAngles;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>Setting it keeps localPosition, which is then relative to the new parent.</summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public List<Transform>.Enumerator GetEnumerator() => children.GetEnumerator();

		internal override Component Copy()
		{
			Transform copy = (Transform)base.Copy();
			copy.children = new List<Transform>();
			copy.parentTransform = null;
			return copy;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();

		internal override Component Copy()
		{
			Renderer copy = (Renderer)base.Copy();
			copy.material = new Material { mainTexture = material.mainTexture };
			return copy;
		}
	}

	/// <summary>A trigger box centred on the position and sized by the local scale.</summary>
	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class AudioSource : Component
	{
		public readonly List<AudioClip> played = new List<AudioClip>();

		public void PlayOneShot(AudioClip clip) => played.Add(clip);

		internal override Component Copy() => new AudioSource();
	}

	/// <summary>An orthographic camera showing orthographicSize world units above and below its centre.</summary>
	public class Camera : Component
	{
		public float orthographicSize = 5;

		public static Camera main => Host.objects.Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float pixels = Screen.height / (2 * orthographicSize);
			return new Vector3(Screen.width / 2f + (p.x - c.x) * pixels, Screen.height / 2f + (p.y - c.y) * pixels, p.z - c.z);
		}
	}

	public static class Screen
	{
		public static int width = 480;
		public static int height = 800;
		public static ScreenOrientation orientation;
		public static int sleepTimeout;
	}

	public static class Time
	{
		public static float timeScale = 1;
		internal static float frameTime;
		public static float deltaTime => frameTime * timeScale;
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		/// <summary>The maximum is left out.</summary>
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		public static int touchCount;

		public static bool GetKey(KeyCode key) => held.Contains(key);

		/// <summary>True only in the first frame that the key is down.</summary>
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		public static void Press(KeyCode key)
		{
			if (held.Add(key))
			{
				down.Add(key);
			}
		}

		public static void Release(KeyCode key) => held.Remove(key);

		internal static void EndFrame() => down.Clear();

		internal static void Reset()
		{
			held.Clear();
			down.Clear();
			touchCount = 0;
		}
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static int loadedLevel;

		/// <summary>The level is loaded at the end of the frame.</summary>
		public static void LoadLevel(int index) => Host.pendingLevel = index;

		public static void LoadLevel(string name) => LoadLevel(Host.levels.FindIndex(level => level.name == name));
	}

	/// <summary>What one GUI call drew: its kind ("label", "box" or "button"), text or image, and GUI.color.</summary>
	public record Drawn(string kind, Rect rect, string text, Texture image, Color color);

	public static class GUI
	{
		public static GUISkin skin;
		public static Color color = Color.white;
		/// <summary>What the last frame drew, in order.</summary>
		public static readonly List<Drawn> drawn = new List<Drawn>();
		/// <summary>A screen point, with y downward, clicked in the next frame; the first Button under it takes it.</summary>
		public static Vector2? click;

		public static void Label(Rect position, string text) => Draw("label", position, text, null);

		public static void Box(Rect position, string text) => Draw("box", position, text, null);

		public static bool Button(Rect position, string text) => Draw("button", position, text, null);

		public static bool Button(Rect position, Texture image) => Draw("button", position, null, image);

		static bool Draw(string kind, Rect position, string text, Texture image)
		{
			drawn.Add(new Drawn(kind, position, text, image, color));
			if (kind != "button" || click is not Vector2 point || !position.Contains(point))
			{
				return false;
			}
			click = null;
			return true;
		}
	}

	/// <summary>
	/// The host's side of the stand-in: the level list, the live objects and the frame loop.
	/// </summary>
	public static class Host
	{
		public static readonly List<(string name, Action build)> levels = new List<(string name, Action build)>();
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static int pendingLevel = -1;
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		/// <summary>Starts anew, as a new run of the program would.</summary>
		public static void Reset()
		{
			levels.Clear();
			Time.timeScale = 1;
			Input.Reset();
			GUI.click = null;
		}

		/// <summary>Drops the running level's objects and builds level index.</summary>
		public static void Load(int index)
		{
			foreach (GameObject o in objects.ToList())
			{
				o.Remove();
			}
			touching.Clear();
			GUI.drawn.Clear();
			pendingLevel = -1;
			Application.loadedLevel = index;
			levels[index].build();
		}

		/// <summary>Takes a built object out of the level, to be cloned by Instantiate.</summary>
		public static GameObject Prefab(GameObject gameObject)
		{
			gameObject.Remove();
			return gameObject;
		}

		/// <summary>
		/// Runs one frame of the given seconds: Start before a script's first Update, trigger
		/// contacts, Update, then OnGUI; a level asked for is loaded at the end. Returns whether one was.
		/// </summary>
		public static bool Frame(float seconds)
		{
			Time.frameTime = seconds;
			foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			Triggers();
			foreach (MonoBehaviour b in Behaviours().Where(b => b.started))
			{
				Call(b, "Update");
			}
			// A click gets a GUI pass of its own, as an input event does, before the pass that draws.
			if (GUI.click != null)
			{
				OnGUI();
			}
			OnGUI();
			Input.EndFrame();
			if (pendingLevel < 0)
			{
				return false;
			}
			Load(pendingLevel);
			return true;
		}

		static void OnGUI()
		{
			GUI.drawn.Clear();
			foreach (MonoBehaviour b in Behaviours().Where(b => b.started))
			{
				Call(b, "OnGUI");
			}
			GUI.click = null;
		}

		static IEnumerable<MonoBehaviour> Behaviours() =>
			objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>().ToList()).Where(b => b.gameObject.live);

		static void Call(MonoBehaviour b, string method, params object[] args) =>
			b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);

		/// <summary>Sends OnTriggerEnter to the scripts of both objects when two enabled colliders start to overlap.</summary>
		static void Triggers()
		{
			List<Collider> colliders = objects.Select(o => o.GetComponent<Collider>()).Where(c => c != null).ToList();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if (!a.enabled || !b.enabled || !a.gameObject.live || !b.gameObject.live || !Overlap(a.transform, b.transform))
					{
						continue;
					}
					now.Add((a, b));
					if (!touching.Contains((a, b)))
					{
						a.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(s => Call(s, "OnTriggerEnter", b));
						b.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(s => Call(s, "OnTriggerEnter", a));
					}
				}
			}
			touching = now;
		}

		static bool Overlap(Transform a, Transform b)
		{
			Vector3 d = a.position - b.position;
			Vector3 s = a.localScale, t = b.localScale;
			return Math.Abs(d.x) * 2 < Math.Abs(s.x) + Math.Abs(t.x)
				&& Math.Abs(d.y) * 2 < Math.Abs(s.y) + Math.Abs(t.y)
				&& Math.Abs(d.z) * 2 < Math.Abs(s.z) + Math.Abs(t.z);
		}
	}
}
