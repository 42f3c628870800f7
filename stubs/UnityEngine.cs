// Stand-in for the Unity engine: it holds only the members that ObroVia calls, plus the frame step
// and the calls that a host needs to drive the script. It is not the engine and renders nothing.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public enum HideFlags {
		None = 0,
		HideInInspector = 2
	}

	[System.AttributeUsage (System.AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : System.Attribute {
	}

	public class Object {
		public string name = "";
		public HideFlags hideFlags;
	}

	public class Component : Object {
		public GameObject gameObject;

		public T GetComponent<T> () where T : Component {
			return gameObject.GetComponent<T> ();
		}
	}

	public class MonoBehaviour : Component {
	}

	public class GameObject : Object {
		private readonly List<Component> components = new List<Component> ();

		public T GetComponent<T> () where T : Component {
			foreach (Component c in components) {
				if (c is T t) {
					return t;
				}
			}
			return null;
		}

		public T AddComponent<T> () where T : Component, new() {
			T c = new T ();
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		// Calls the named method, public or not, on each component that has it, as the engine
		// calls OnEnable, Update and LateUpdate.
		public void SendMessage (string methodName) {
			foreach (Component c in components.ToArray ()) {
				MethodInfo m = c.GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
				if (m != null) {
					m.Invoke (c, BindingFlags.DoNotWrapExceptions, null, null, null);
				}
			}
		}
	}

	public class TextAsset : Object {
		public readonly string text;

		public TextAsset (string text) {
			this.text = text;
		}
	}

	public class ParticleSystem : Component {
		public struct Particle {
			public Vector3 position;
			public float rotation;
			public Color32 color;
			public float size;
			internal float remainingLifetime;
		}

		public float startLifetime;
		public float emissionRate;
		public float time;
		public bool enableEmission = true;
		private bool playing;
		private float toEmit;
		private readonly List<Particle> particles = new List<Particle> ();

		public void Play () {
			playing = true;
		}

		public void Stop () {
			playing = false;
		}

		public void Clear () {
			particles.Clear ();
			toEmit = 0.0f;
		}

		// The engine's own step, once a frame after Update and before LateUpdate: ages the
		// particles, drops the expired ones and emits new ones at emissionRate.
		public void Step (float deltaTime) {
			if (!playing) {
				return;
			}
			time += deltaTime;
			for (int i = 0; i < particles.Count; i++) {
				Particle p = particles[i];
				p.remainingLifetime -= deltaTime;
				particles[i] = p;
			}
			particles.RemoveAll (p => p.remainingLifetime <= 0.0f);
			if (enableEmission) {
				toEmit += emissionRate * deltaTime;
				for (; toEmit >= 1.0f; toEmit -= 1.0f) {
					particles.Add (new Particle { remainingLifetime = startLifetime });
				}
			}
		}

		public int GetParticles (Particle[] array) {
			int n = System.Math.Min (array.Length, particles.Count);
			particles.CopyTo (0, array, 0, n);
			return n;
		}

		public void SetParticles (Particle[] array, int size) {
			particles.Clear ();
			for (int i = 0; i < size; i++) {
				particles.Add (array[i]);
			}
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color (float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white {
			get { return new Color (1.0f, 1.0f, 1.0f, 1.0f); }
		}

		public static Color black {
			get { return new Color (0.0f, 0.0f, 0.0f, 1.0f); }
		}
	}

	public struct Color32 {
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public static implicit operator Color32 (Color c) {
			return new Color32 { r = ToByte (c.r), g = ToByte (c.g), b = ToByte (c.b), a = ToByte (c.a) };
		}

		private static byte ToByte (float v) {
			return (byte) System.Math.Round (System.Math.Clamp (v, 0.0f, 1.0f) * 255.0f);
		}
	}

	public static class Mathf {
		public const float Deg2Rad = (float) (System.Math.PI / 180.0);

		public static float Cos (float f) {
			return (float) System.Math.Cos (f);
		}

		public static float Sin (float f) {
			return (float) System.Math.Sin (f);
		}

		public static float Sqrt (float f) {
			return (float) System.Math.Sqrt (f);
		}

		public static float Max (float a, float b) {
			return a > b ? a : b;
		}
	}

	public static class Random {
		private static readonly System.Random generator = new System.Random ();

		public static float value {
			get { return (float) generator.NextDouble (); }
		}
	}

	public static class Time {
		public static float maximumDeltaTime = 0.3333333f;
		// The last frame's length, which the host sets each frame as the engine does.
		public static float deltaTime = 0.02f;
	}
}
