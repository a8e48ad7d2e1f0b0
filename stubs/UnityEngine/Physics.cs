// Part of a plain stand-in for the Unity engine, not Unity itself: the camera, colliders, rays, overlaps and
// bodies that fall, with only the members that this project calls. There is no collision solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (Camera camera in Engine.Components<Camera>())
				{
					return camera;
				}

				return null;
			}
		}

		private float PixelsPerUnit
		{
			get { return Screen.height/(2*orthographicSize); }
		}

		public Vector3 WorldToScreenPoint(Vector3 point)
		{
			Vector3 offset = point - transform.position;
			return new Vector3(offset.x*PixelsPerUnit + Screen.width/2f, offset.y*PixelsPerUnit + Screen.height/2f, offset.z);
		}

		public Ray ScreenPointToRay(Vector3 point)
		{
			Vector3 origin = transform.position + new Vector3((point.x - Screen.width/2f)/PixelsPerUnit,
				(point.y - Screen.height/2f)/PixelsPerUnit);
			return new Ray(origin);
		}
	}

	/// <summary>
	/// Every ray looks along +z.
	/// </summary>
	public struct Ray
	{
		public Vector3 origin;

		public Ray(Vector3 origin)
		{
			this.origin = origin;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}

	/// <summary>
	/// A ray looks along +z: a box is hit where its x and y bounds hold the ray's origin, the nearest first.
	/// </summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			RaycastHit[] hits = RaycastAll(ray);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (BoxCollider box in Engine.Components<BoxCollider>())
			{
				Vector3 half = Vector3.Scale(box.transform.lossyScale, box.size)*0.5f;
				Vector3 offset = ray.origin - box.transform.position;
				if (Math.Abs(offset.x) <= half.x && Math.Abs(offset.y) <= half.y)
				{
					RaycastHit hit = new RaycastHit();
					hit.collider = box;
					hits.Add(hit);
				}
			}

			hits.Sort((a, b) => a.collider.transform.position.z.CompareTo(b.collider.transform.position.z));
			return hits.ToArray();
		}
	}

	public abstract class Collider2D : Behaviour
	{
		internal static List<Collider2D> all = new List<Collider2D>();

		internal abstract bool Overlaps(Vector2 point, float radius);
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override bool Overlaps(Vector2 point, float r)
		{
			return Vector2.Distance(point, transform.position) <= radius*transform.lossyScale.x + r;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override bool Overlaps(Vector2 point, float r)
		{
			Vector3 half = Vector3.Scale(transform.lossyScale, size)*0.5f;
			Vector2 offset = point - (Vector2) transform.position;
			return new Vector2(Math.Max(Math.Abs(offset.x) - half.x, 0f), Math.Max(Math.Abs(offset.y) - half.y, 0f)).magnitude <= r;
		}
	}

	public static class Physics2D
	{
		/// <summary>
		/// The enabled colliders of live objects that overlap the circle.
		/// </summary>
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			List<Collider2D> found = new List<Collider2D>();
			foreach (Collider2D collider in Collider2D.all)
			{
				if (collider.enabled && collider.gameObject.Live && collider.Overlaps(point, radius))
				{
					found.Add(collider);
				}
			}

			return found.ToArray();
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;

		public bool isKinematic;

		public float gravityScale = 1f;
	}

	public struct LayerMask
	{
		/// <summary>
		/// The project's layer list, which Unity reads from the project settings; here the host sets it.
		/// </summary>
		public static List<string> layers = new List<string>();

		public static int NameToLayer(string layerName)
		{
			return layers.IndexOf(layerName);
		}
	}
}
