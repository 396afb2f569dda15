// Stand-in for the plain parts of UnityEngine that the scripts use: Camera, Animator, AudioSource, AudioClip,
// ParticleSystem, Renderer, Material, PrimitiveType, Rendering.ShadowCastingMode, UI.Text and UI.Image.
// No renderer, sound or device here: each keeps what it is given.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera> ();
		public float nearClipPlane = 0.3f;

		public Camera ()
		{
			cameras.Add (this);
		}

		// the enabled camera tagged MainCamera
		public static Camera main {
			get {
				cameras.RemoveAll (c => c.destroyed);
				return cameras.FirstOrDefault (c => c.enabled && c.gameObject.tag == "MainCamera" && c.gameObject.activeInHierarchy);
			}
		}

		public int pixelHeight => 720;

		// the point that far in front of the camera
		public Vector3 ScreenToWorldPoint (Vector3 position)
		{
			return transform.position + transform.rotation * Vector3.forward * position.z;
		}
	}

	public class Animator : Behaviour
	{
		// the state it is in: the entry state that the scene gives it
		public string state;
		public float speed = 1;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object> ();

		public void SetBool (string name, bool value)
		{
			parameters [name] = value;
		}

		public void SetInteger (string name, int value)
		{
			parameters [name] = value;
		}

		public void SetFloat (string name, float value)
		{
			parameters [name] = value;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) => new AnimatorStateInfo (state);
	}

	public struct AnimatorStateInfo
	{
		readonly string name;

		internal AnimatorStateInfo (string name)
		{
			this.name = name;
		}

		public bool IsName (string name) => this.name == name;
	}

	public class AudioClip : Object
	{
		public AudioClip (string name)
		{
			this.name = name;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;

		// nothing sounds: only a looping source goes on playing, until Stop
		public bool isPlaying { get; private set; }

		public void Play ()
		{
			isPlaying = loop;
		}

		public void Stop ()
		{
			isPlaying = false;
		}

		public static void PlayClipAtPoint (AudioClip clip, Vector3 position)
		{
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play ()
		{
			isPlaying = true;
		}

		public void Stop ()
		{
			isPlaying = false;
		}
	}

	public class Material : Object
	{
	}

	public class Renderer : Component
	{
		public Rendering.ShadowCastingMode shadowCastingMode;
		public bool receiveShadows;
		public Material material;
	}

	public enum PrimitiveType
	{
		Sphere,
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Image : Behaviour
	{
	}
}
