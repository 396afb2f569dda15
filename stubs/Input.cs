// Stand-in for UnityEngine.Input (keys, touches, acceleration): the host sets this frame's key-downs, the held keys,
// the touches and the acceleration; the key-downs and touches are gone at the end of the frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		UpArrow,
		DownArrow,
		RightArrow,
		LeftArrow,
		X,
		Z,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Ended,
	}

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode> ();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode> ();
		static readonly List<Touch> touches = new List<Touch> ();

		public static Vector3 acceleration;

		public static int touchCount => touches.Count;

		public static Touch GetTouch (int index) => touches [index];

		public static bool GetKeyDown (KeyCode key) => down.Contains (key);

		public static bool GetKey (KeyCode key) => held.Contains (key);

		// the host: a key goes down this frame and is held until released
		public static void pressKey (KeyCode key)
		{
			down.Add (key);
			held.Add (key);
		}

		public static void releaseKey (KeyCode key)
		{
			held.Remove (key);
		}

		public static void touch (TouchPhase phase, Vector2 position)
		{
			touches.Add (new Touch { phase = phase, position = position });
		}

		internal static void endFrame ()
		{
			down.Clear ();
			touches.Clear ();
		}
	}
}
