// A stand-in of the Unity engine: only the members that src/ calls, plus the engine's own part (Engine),
// which runs the frames and the quit. Every object is a UI object, so its transform is a RectTransform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		/// <summary>Copies an object with its children and components into the scene.</summary>
		public static GameObject Instantiate(GameObject original) {
			return Copy(original, original.name + "(Clone)");
		}

		static GameObject Copy(GameObject original, string name) {
			GameObject copy = new GameObject(name);
			copy.SetActive(original.activeSelf);
			copy.transform.rotation = original.transform.rotation;
			foreach (Component component in original.components.Where(c => c != original.transform)) {
				Component clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			foreach (Transform child in original.transform.children) {
				Copy(child.gameObject, child.gameObject.name).transform.SetParent(copy.transform);
			}
			return copy;
		}

		/// <summary>Takes a game object and its children out of the scene at once.</summary>
		public static void Destroy(Object obj) {
			GameObject gameObject = (GameObject)obj;
			gameObject.transform.SetParent(null);
			foreach (Transform child in gameObject.transform.children.ToArray()) {
				Destroy(child.gameObject);
			}
			Engine.objects.Remove(gameObject);
		}

		public static T FindObjectOfType<T>() where T : Object {
			return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
		}
	}

	public class GameObject : Object {
		public string name;
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<RectTransform>();
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component { }

	public class Transform : Component {
		internal Transform parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Quaternion rotation;

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) {
			return children[index];
		}

		public void SetParent(Transform newParent) {
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		public Transform Find(string childName) {
			return children.Find(c => c.gameObject.name == childName);
		}
	}

	public class RectTransform : Transform { }

	public struct Quaternion {
		public float x, y, z, w;

		/// <summary>The rotation by z degrees about z, then x about x, then y about y.</summary>
		public static Quaternion Euler(float x, float y, float z) {
			double h = Math.PI / 360, cx = Math.Cos(x * h), sx = Math.Sin(x * h), cy = Math.Cos(y * h),
				sy = Math.Sin(y * h), cz = Math.Cos(z * h), sz = Math.Sin(z * h);
			return new Quaternion {
				x = (float)(cy * sx * cz + sy * cx * sz), y = (float)(sy * cx * cz - cy * sx * sz),
				z = (float)(cy * cx * sz - sy * sx * cz), w = (float)(cy * cx * cz + sy * sx * sz)
			};
		}
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
	}

	/// <summary>The engine's log, on standard error.</summary>
	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message) {
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public static class Mathf {
		public static int FloorToInt(float f) {
			return (int)Math.Floor(f);
		}
	}

	public enum KeyCode { Tab = 9 }

	public static class Input {
		public static bool GetKeyDown(KeyCode key) {
			return Engine.keys.Contains(key);
		}
	}

	/// <summary>
	/// The engine's own part, which the scripts never call: the scene's objects, its frames and the quit.
	/// </summary>
	public static class Engine {
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static KeyCode[] keys = new KeyCode[0];
		static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

		/// <summary>
		/// One frame of step seconds with the keys pressed in it: Start once on each new script, then FixedUpdate
		/// and Update, on the scripts of active objects only.
		/// </summary>
		public static void Frame(float step, params KeyCode[] pressed) {
			Time.deltaTime = step;
			keys = pressed;
			foreach (MonoBehaviour script in Scripts().Where(started.Add)) {
				Send(script, "Start");
			}
			foreach (string message in new[] { "FixedUpdate", "Update" }) {
				foreach (MonoBehaviour script in Scripts()) {
					Send(script, message);
				}
			}
			keys = new KeyCode[0];
		}

		public static void Quit() {
			foreach (MonoBehaviour script in Scripts()) {
				Send(script, "OnApplicationQuit");
			}
		}

		static MonoBehaviour[] Scripts() {
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
		}

		/// <summary>
		/// Calls a script's method by name, public or not, as the engine and a button do. An exception from the
		/// script is logged and the caller goes on.
		/// </summary>
		public static void Send(MonoBehaviour script, string method, params object[] args) {
			MethodInfo target = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try {
				target?.Invoke(script, args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
		}
	}
}

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text = "";
	}
}
