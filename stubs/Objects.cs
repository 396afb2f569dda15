// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// WaitForSeconds): the members the game's scripts call. Destroyed objects compare equal to null, as in Unity.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name;

		/// <summary>
		/// This stub casts the original to GameObject, so passing a component gives null and then
		/// throws, whereas Unity clones the component's whole object.
		/// </summary>
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject clone = (original as GameObject).clone (null);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone as T;
		}

		public static void Destroy (Object obj)
		{
			Destroy (obj, 0);
		}

		public static void Destroy (Object obj, float t)
		{
			if (obj) {
				Player.destroyAt (obj, Time.time + t);
			}
		}

		static bool alive (Object obj) => obj is not null && !obj.destroyed;

		public static implicit operator bool (Object obj) => alive (obj);

		public static bool operator == (Object a, Object b) => alive (a) ? ReferenceEquals (a, b) : !alive (b);

		public static bool operator != (Object a, Object b) => !(a == b);

		public override bool Equals (object other) => other is Object obj && this == obj;

		public override int GetHashCode () => base.GetHashCode ();
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component> ();
		internal bool isAsset;
		bool active = true;

		public GameObject (string name)
		{
			this.name = name;
			transform = new Transform ();
			attach (transform);
			Player.objects.Add (this);
		}

		public bool activeSelf => active;

		public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// This stub only sets the flag and calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public void SetActive (bool value)
		{
			active = value;
		}

		public T AddComponent<T> () where T : Component, new()
		{
			T component = new T ();
			attach (component);
			return component;
		}

		public T GetComponent<T> ()
		{
			foreach (Component component in components) {
				if (component is T found) {
					return found;
				}
			}
			return default;
		}

		public static GameObject FindGameObjectWithTag (string tag) => FindGameObjectsWithTag (tag).FirstOrDefault ();

		/// <summary>
		/// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag (string tag)
		{
			return Player.objects.Where (o => o.tag == tag && o.activeInHierarchy).ToArray ();
		}

		public static GameObject CreatePrimitive (PrimitiveType type)
		{
			GameObject primitive = new GameObject (type.ToString ());
			primitive.AddComponent<Renderer> ();
			return primitive;
		}

		void attach (Component component)
		{
			component.gameObject = this;
			components.Add (component);
			Player.added (component);
		}

		internal GameObject clone (Transform parent)
		{
			GameObject copy = new GameObject (name);
			copy.tag = tag;
			copy.active = active;
			copy.transform.localScale = transform.localScale;
			if (parent is not null) {
				copy.transform.parent = parent;
				copy.transform.localPosition = transform.localPosition;
				copy.transform.localRotation = transform.localRotation;
			}
			foreach (Component component in components.Where (c => c is not Transform)) {
				// Components are copied field by field, so a reference to another object inside
				// the original still points into the original, whereas Unity remaps such
				// references to the clone.
				copy.attach (component.copy ());
			}
			foreach (Transform child in transform.children) {
				child.gameObject.clone (copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T> () => gameObject.GetComponent<T> ();

		internal virtual Component copy () => (Component)MemberwiseClone ();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		/// <summary>
		/// This stub returns nothing, while Unity returns a Coroutine.
		/// </summary>
		public void StartCoroutine (IEnumerator routine)
		{
			Player.startCoroutine (this, routine);
		}

		internal override Component copy ()
		{
			MonoBehaviour copy = (MonoBehaviour)base.copy ();
			copy.started = false;
			return copy;
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Transform : Component, IEnumerable
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform> ();

		// setting the parent keeps the world position and rotation, as Unity does by default
		public Transform parent {
			get => parentTransform;
			set {
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				parentTransform?.children.Remove (this);
				parentTransform = value;
				parentTransform?.children.Add (this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		Vector3 lossyScale => parent is null ? localScale : Vector3.Scale (parent.lossyScale, localScale);

		public Vector3 position {
			get => parent is null ? localPosition : parent.position + parent.rotation * Vector3.Scale (parent.lossyScale, localPosition);
			set {
				if (parent is null) {
					localPosition = value;
				} else {
					Vector3 scale = parent.lossyScale;
					Vector3 local = Quaternion.Inverse (parent.rotation) * (value - parent.position);
					localPosition = new Vector3 (local.x / scale.x, local.y / scale.y, local.z / scale.z);
				}
			}
		}

		public Quaternion rotation {
			get => parent is null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent is null ? value : Quaternion.Inverse (parent.rotation) * value;
		}

		public Vector3 eulerAngles => rotation.eulerAngles;

		// its children, as Unity's foreach over a Transform gives them
		public IEnumerator GetEnumerator () => children.ToList ().GetEnumerator ();

		public void Rotate (Vector3 eulers)
		{
			localRotation = localRotation * Quaternion.Euler (eulers);
		}

		public void Rotate (Vector3 axis, float angle)
		{
			localRotation = localRotation * Quaternion.AngleAxis (angle, axis);
		}

		public void LookAt (Transform target)
		{
			LookAt (target.position);
		}

		public void LookAt (Vector3 worldPosition)
		{
			Vector3 forward = worldPosition - position;
			if (forward.magnitude > 1e-5f) {
				rotation = Quaternion.LookRotation (forward, Vector3.up);
			}
		}

		public void RotateAround (Vector3 point, Vector3 axis, float angle)
		{
			Quaternion turn = Quaternion.AngleAxis (angle, axis);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}
	}
}
