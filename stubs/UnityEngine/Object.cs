// Part of a plain stand-in for the Unity engine, not Unity itself: objects, components, behaviours,
// coroutines and the host's frame loop, with only the members that this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		internal bool destroyed;

		internal virtual bool Alive
		{
			get { return !destroyed; }
		}

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be copied here; Unity also instantiates a component, which
			// here fails the cast and throws.
			Transform transform = ((GameObject) original).transform;
			return Instantiate(original, transform.position, transform.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = ((GameObject) original).Copy(null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.Activate();
			return copy;
		}

		public static void Destroy(Object obj)
		{
			GameObject gameObject = obj as GameObject;
			if (gameObject == null)
			{
				obj.destroyed = true;
				return;
			}

			// Takes effect at once and calls no OnDisable or OnDestroy, while Unity destroys at
			// the end of the frame and sends those messages.
			gameObject.transform.parent = null;
			gameObject.Kill();
		}

		// As in Unity, a destroyed object equals null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object) a == null || !a.Alive;
			bool bNull = (object) b == null || !b.Alive;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();

		internal List<Component> components = new List<Component>();

		internal bool isPrefab;

		public Transform transform;

		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			all.Add(this);
		}

		public bool activeSelf { get; private set; } = true;

		public Rigidbody2D rigidbody2D
		{
			get { return GetComponent<Rigidbody2D>(); }
		}

		/// <summary>
		/// In the running scene: not destroyed, active with all its parents, and not part of a prefab.
		/// </summary>
		internal bool Live
		{
			get { return Alive && activeSelf && (transform.parent == null ? !isPrefab : transform.parent.gameObject.Live); }
		}

		public void SetActive(bool value)
		{
			bool wasActive = activeSelf;
			activeSelf = value;
			// Turning an object off calls no OnDisable here, unlike Unity.
			if (value && !wasActive)
			{
				Activate();
			}
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in components)
			{
				if (component is T found && !component.destroyed)
				{
					return found;
				}
			}

			return null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			// Inactive children are searched too, while Unity's GetComponentInChildren skips
			// inactive objects by default.
			T found = GetComponent<T>();
			foreach (Transform child in transform.children)
			{
				found = found ?? child.gameObject.GetComponentInChildren<T>();
			}

			return found;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			Attach(component);
			if (Live && !Engine.loading)
			{
				Engine.Wake(component as Behaviour);
			}

			return component;
		}

		private void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if (component is Behaviour behaviour)
			{
				behaviour.awoken = behaviour.started = false;
			}

			if (component is Collider2D collider)
			{
				Collider2D.all.Add(collider);
			}
		}

		internal GameObject Copy(Transform parent)
		{
			GameObject copy = new GameObject(name);
			copy.layer = layer;
			copy.activeSelf = activeSelf;
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			copy.transform.rotation = transform.rotation;
			foreach (Component component in components)
			{
				if (!(component is Transform))
				{
					// Fields are copied shallowly, so references to objects inside the copied
					// hierarchy still point at the original, while Unity remaps them to the
					// copies.
					copy.Attach(component.Clone());
				}
			}

			foreach (Transform child in transform.children)
			{
				child.gameObject.Copy(copy.transform);
			}

			return copy;
		}

		internal void Activate()
		{
			if (!Live || Engine.loading)
			{
				return;
			}

			ActivateSelf();
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.Activate();
			}
		}

		internal void ActivateSelf()
		{
			foreach (Component component in components.ToArray())
			{
				Engine.Wake(component as Behaviour);
			}
		}

		internal void Kill()
		{
			destroyed = true;
			all.Remove(this);
			foreach (Component component in components)
			{
				if (component is Collider2D collider)
				{
					Collider2D.all.Remove(collider);
				}
			}

			foreach (Transform child in transform.children)
			{
				child.gameObject.Kill();
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public new string name
		{
			get { return gameObject.name; }
		}

		internal override bool Alive
		{
			get { return !destroyed && gameObject.Alive; }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		internal Component Clone()
		{
			return (Component) MemberwiseClone();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;

		internal bool awoken;

		internal bool started;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine();
			coroutine.owner = this;
			coroutine.routine = routine;
			coroutine.Step();
			if (!coroutine.done)
			{
				Engine.coroutines.Add(coroutine);
			}

			return coroutine;
		}
	}

	public class Transform : Component
	{
		private Transform parentTransform;

		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;

		public Vector3 localScale = Vector3.one;

		public Quaternion rotation;

		/// <summary>
		/// As in Unity, a new parent keeps the world position.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}

				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}

				position = world;
			}
		}

		public Vector3 lossyScale
		{
			get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
		}

		public Vector3 position
		{
			// The parent's rotation is ignored, unlike Unity, where a rotated parent turns its
			// children's world positions.
			get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 scale = lossyScale;
			Vector3 offset = point - position;
			return new Vector3(offset.x/scale.x, offset.y/scale.y, offset.z/scale.z);
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;

		internal IEnumerator routine;

		internal object wait;

		internal bool done;

		internal bool Ready
		{
			get
			{
				WaitForSeconds seconds = wait as WaitForSeconds;
				Coroutine child = wait as Coroutine;
				return seconds != null ? Time.time >= seconds.until : child == null || child.done;
			}
		}

		internal void Step()
		{
			try
			{
				done = !routine.MoveNext();
				wait = done ? null : routine.Current;
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogError(e);
			}
		}
	}

	public class WaitForSeconds
	{
		internal float until;

		public WaitForSeconds(float seconds)
		{
			until = Time.time + seconds;
		}
	}

	/// <summary>
	/// The host's side of the stand-in: what Unity does when it loads a scene and runs its frames.
	/// </summary>
	public static class Engine
	{
		internal static bool loading;

		internal static List<Coroutine> coroutines = new List<Coroutine>();

		private static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Unloads the scene before; what is built until the first frame wakes up in that frame.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject gameObject in GameObject.all.ToArray())
			{
				gameObject.Kill();
			}

			coroutines.Clear();
			loading = true;
			Time.time = 0f;
			Time.timeScale = 1f;
			Input.held.Clear();
			Input.EndFrame();
			// Twice: nothing drawn now, nor in the frame before.
			GUI.EndFrame();
			GUI.EndFrame();
			Application.loadedLevelName = null;
		}

		/// <summary>
		/// A prefab: kept out of the running scene, copied in by Instantiate.
		/// </summary>
		public static GameObject Prefab(string name)
		{
			GameObject prefab = new GameObject(name);
			prefab.isPrefab = true;
			return prefab;
		}

		public static void Frame(float seconds = 1f/30)
		{
			if (loading)
			{
				loading = false;
				foreach (GameObject gameObject in GameObject.all.ToArray())
				{
					if (gameObject.Live)
					{
						gameObject.ActivateSelf();
					}
				}
			}

			Time.deltaTime = seconds*Time.timeScale;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
			{
				if (behaviour.enabled && !behaviour.started)
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}

				if (behaviour.enabled && behaviour.Alive)
				{
					Call(behaviour, "Update");
				}
			}

			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (!coroutine.owner.gameObject.Live)
				{
					coroutine.done = true;
				}
				else if (coroutine.Ready)
				{
					coroutine.Step();
				}

				if (coroutine.done)
				{
					coroutines.Remove(coroutine);
				}
			}

			foreach (Rigidbody2D body in Components<Rigidbody2D>())
			{
				if (!body.isKinematic)
				{
					body.velocity += new Vector2(0f, -9.81f)*body.gravityScale*Time.deltaTime;
					body.transform.position += (Vector3) (body.velocity*Time.deltaTime);
				}
			}

			foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
			{
				if (behaviour.enabled)
				{
					Call(behaviour, "OnGUI");
				}
			}

			GUI.EndFrame();
			Input.EndFrame();
		}

		/// <summary>
		/// The live components of a type, looked up lazily, so that what a frame destroys is skipped.
		/// </summary>
		internal static IEnumerable<T> Components<T>() where T : Component
		{
			foreach (GameObject gameObject in GameObject.all.ToArray())
			{
				foreach (Component component in gameObject.components.ToArray())
				{
					if (component is T found && component.Alive && gameObject.Live)
					{
						yield return found;
					}
				}
			}
		}

		internal static void Wake(Behaviour behaviour)
		{
			if ((object) behaviour == null)
			{
				return;
			}

			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				Call(behaviour, "Awake");
			}

			if (behaviour.enabled && behaviour.Alive)
			{
				Call(behaviour, "OnEnable");
			}
		}

		private static void Call(Behaviour target, string message)
		{
			MethodInfo method = null;
			string key = target.GetType().FullName + "." + message;
			if (!messages.TryGetValue(key, out method))
			{
				for (Type type = target.GetType(); method == null && type != null; type = type.BaseType)
				{
					method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
						BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}

				messages[key] = method;
			}

			try
			{
				// A Start that returns an IEnumerator is invoked but its routine is dropped, while
				// Unity runs it as a coroutine.
				method?.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}
	}
}
