// Stand-in for the Unity player's own loop: what the engine does around the scripts. The host (example/) registers how
// each scene is made, starts, and calls frame(): Start what is new, Update all, run coroutines, carry out Destroy,
// clear this frame's key-downs, add 1/60 s to the clock. Also Time, SceneManager's scene load, Debug and SystemInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<GameObject> objects = new List<GameObject> ();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		static readonly List<(Object obj, float at)> doomed = new List<(Object, float)> ();
		static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> routines = new List<(MonoBehaviour, IEnumerator, float)> ();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		static string sceneToLoad;

		public static string sceneName { get; private set; }

		public static void registerScene (string name, Action make)
		{
			scenes [name] = make;
		}

		// a new start: no scene, and PlayerPrefs read again from its file
		public static void reset ()
		{
			unloadScene ();
			sceneToLoad = null;
			PlayerPrefs.forget ();
		}

		public static void loadScene (string name)
		{
			unloadScene ();
			sceneName = name;
			scenes [name] ();
		}

		// what the host makes that is no part of the scene: a prefab, to be cloned by Instantiate
		public static GameObject asset (GameObject obj)
		{
			obj.isAsset = true;
			objects.Remove (obj);
			return obj;
		}

		public static void frame ()
		{
			if (sceneToLoad != null) {
				string name = sceneToLoad;
				sceneToLoad = null;
				loadScene (name);
			}
			behaviours.RemoveAll (b => b.destroyed);
			List<MonoBehaviour> now = behaviours.ToList ();
			foreach (MonoBehaviour behaviour in now.Where (b => runs (b) && !b.started)) {
				behaviour.started = true;
				call (behaviour, "Start");
			}
			foreach (MonoBehaviour behaviour in now.Where (b => runs (b) && b.started)) {
				call (behaviour, "Update");
			}
			foreach (var routine in routines.ToList ()) {
				routines.Remove (routine);
				if (!routine.owner) {
				} else if (Time.time < routine.resumeAt) {
					routines.Add (routine);
				} else {
					resume (routine.owner, routine.routine);
				}
			}
			foreach (var item in doomed.Where (d => d.at <= Time.time).ToList ()) {
				doomed.Remove (item);
				destroyNow (item.obj);
			}
			Input.endFrame ();
			Time.time += Time.deltaTime;
		}

		internal static void requestScene (string name)
		{
			sceneToLoad = name;
		}

		internal static void added (Component component)
		{
			if (component is MonoBehaviour behaviour) {
				behaviours.Add (behaviour);
				call (behaviour, "Awake");
			}
		}

		internal static void destroyAt (Object obj, float at)
		{
			doomed.Add ((obj, at));
		}

		internal static void startCoroutine (MonoBehaviour owner, IEnumerator routine)
		{
			resume (owner, routine);
		}

		static void resume (MonoBehaviour owner, IEnumerator routine)
		{
			if (routine.MoveNext ()) {
				float wait = routine.Current is WaitForSeconds w ? w.seconds : Time.deltaTime / 2;
				routines.Add ((owner, routine, Time.time + wait));
			}
		}

		static bool runs (MonoBehaviour behaviour)
		{
			return !behaviour.destroyed && behaviour.enabled && !behaviour.gameObject.isAsset && behaviour.gameObject.activeInHierarchy;
		}

		static void call (MonoBehaviour behaviour, string method)
		{
			behaviour.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke (behaviour, null);
		}

		static void unloadScene ()
		{
			foreach (GameObject obj in objects.ToList ()) {
				destroyNow (obj);
			}
			behaviours.Clear ();
			routines.Clear ();
			doomed.Clear ();
		}

		static void destroyNow (Object obj)
		{
			if (obj is GameObject gameObject) {
				foreach (Transform child in gameObject.transform.children.ToList ()) {
					destroyNow (child.gameObject);
				}
				foreach (Component component in gameObject.components) {
					component.destroyed = true;
				}
				gameObject.transform.parent?.children.Remove (gameObject.transform);
				objects.Remove (gameObject);
			} else if (obj is Component component) {
				component.gameObject.components.Remove (component);
			}
			obj.destroyed = true;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }

		public static float deltaTime => 1f / 60;
	}

	public static class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine (message);
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => Environment.MachineName;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// the named scene replaces this one at the next frame
		public static void LoadScene (string sceneName)
		{
			Player.requestScene (sceneName);
		}
	}
}
