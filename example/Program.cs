// Plays the engine's part for ObroVia on the stand-in from stubs/: builds the object, calls OnEnable,
// then runs frames in the engine's order and prints what the particles do.
using System.IO;
using System.Linq;
using UnityEngine;

string[] files = args.Where (a => a != "--loop").ToArray ();
if (files.Length == 0) {
	System.Console.WriteLine ("usage: dotnet run --project example -- EFFECT.pex [EFFECT.pex ...] [--loop]");
	return;
}

GameObject go = new GameObject ();
ParticleSystem system = go.AddComponent<ParticleSystem> ();
ObroVia effect = go.AddComponent<ObroVia> ();
effect.loop = args.Contains ("--loop");
ParticleSystem.Particle[] shown = new ParticleSystem.Particle[10000];
int frame = 0;
int frames = (int) System.Math.Round (3.0f / Time.deltaTime);

foreach (string file in files) {
	// Assigning source as a user swapping the asset would: ObroVia's Update reloads it.
	effect.source = new TextAsset (File.ReadAllText (file)) { name = Path.GetFileNameWithoutExtension (file) };
	if (frame == 0) {
		go.SendMessage ("OnEnable");
	}
	System.Console.WriteLine ("playing " + effect.source.name);
	for (int i = 0; i < frames; i++) {
		go.SendMessage ("Update");
		system.Step (Time.deltaTime);
		go.SendMessage ("LateUpdate");
		if (++frame % 10 == 0) {
			int count = system.GetParticles (shown);
			string first = count == 0 ? "" : string.Format (" first at ({0:F1}, {1:F1}) size {2:F1} colour ({3}, {4}, {5}, {6})",
				shown[0].position.x, shown[0].position.y, shown[0].size, shown[0].color.r, shown[0].color.g, shown[0].color.b, shown[0].color.a);
			System.Console.WriteLine ("frame {0}: time {1:F2} {2} {3} live{4}", frame, system.time, system.enableEmission ? "emitting" : "stopped", count, first);
		}
	}
}
