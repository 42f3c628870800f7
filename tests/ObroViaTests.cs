using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class ObroViaTests {
	const float DT = 0.02f;
	/// <summary>
	/// Shared read buffer; First returns only its slot 0, which the asserts take as the oldest
	/// particle.
	/// </summary>
	ParticleSystem.Particle[] shown = new ParticleSystem.Particle[1000];

	// example/fire.pex with its variances at 0, so that results are exact, and the given changes:
	// "element attribute=value", or "element" alone to drop it.
	static TextAsset Pex (string name, params string[] changes) {
		XmlDocument doc = new XmlDocument ();
		doc.Load (Path.Combine (AppContext.BaseDirectory, "fire.pex"));
		string[] zero = { "sourcePositionVariance x=0", "sourcePositionVariance y=0", "speedVariance value=0", "particleLifespanVariance value=0", "angleVariance value=0", "startParticleSizeVariance value=0", "finishParticleSizeVariance value=0" };
		foreach (string change in zero.Concat (changes)) {
			// Splitting on both space and '=' turns "gravity y=0" into three parts and "maxRadius"
			// into one.
			string[] parts = change.Split (' ', '=');
			// Only the first element with that tag is changed.
			XmlElement e = (XmlElement) doc.GetElementsByTagName (parts[0])[0];
			if (parts.Length == 1) {
				e.ParentNode.RemoveChild (e);
			} else {
				e.SetAttribute (parts[1], parts[2]);
			}
		}
		return new TextAsset (doc.OuterXml) { name = name };
	}

	static (GameObject, ParticleSystem, ObroVia) Play (TextAsset source, bool loop = false, int loopDelay = 1000) {
		GameObject go = new GameObject ();
		ParticleSystem system = go.AddComponent<ParticleSystem> ();
		ObroVia effect = go.AddComponent<ObroVia> ();
		effect.source = source;
		effect.loop = loop;
		effect.loopDelay = loopDelay;
		go.SendMessage ("OnEnable");
		return (go, system, effect);
	}

	/// <summary>
	/// Update, then the system's Step, then LateUpdate, matching the host in example/Program.cs.
	/// </summary>
	static void Frames (GameObject go, ParticleSystem system, int n, float dt = DT) {
		Time.deltaTime = dt;
		for (int i = 0; i < n; i++) {
			go.SendMessage ("Update");
			system.Step (dt);
			go.SendMessage ("LateUpdate");
		}
	}

	ParticleSystem.Particle First (ParticleSystem system) {
		Assert.True (system.GetParticles (shown) > 0);
		return shown[0];
	}

	[Fact]
	public void GravityEffectPlays () {
		var (go, system, _) = Play (Pex ("fire"));
		Assert.Equal (1.5f, system.startLifetime);
		// The rate is the particle count over the lifespan: 100 / 1.5 ≈ 66.667 a second.
		Assert.Equal (100 / 1.5f, system.emissionRate, 3);
		Frames (go, system, 10);
		// Speed 80 straight up, gravity -40; each frame adds gravity to the velocity, then moves.
		ParticleSystem.Particle p = First (system);
		Assert.Equal (0.0f, p.position.x, 3);
		// Ten frames add gravity 1+2+…+10 = 55 times dt², so y = 16 − 40 × 0.0004 × 55 = 15.12.
		Assert.Equal (80 * 0.2f - 40 * DT * DT * 55, p.position.y, 3);
		// Size moves from 48 to 12 over 1.5 s, giving 48 − 4.8 = 43.2 at 0.2 s, then 43.2 / 64 ×
		// 50 = 33.75.
		Assert.Equal ((48 + (12 - 48) / 1.5f * 0.2f) / 64 * 50, p.size, 3);
		Assert.Equal (new byte[] { 255, 111, 0, 221 }, new[] { p.color.r, p.color.g, p.color.b, p.color.a });
		// Flipped, at 25 frames a second: the same path upside down, in real time.
		var (flippedGo, flipped, _) = Play (Pex ("fire", "yCoordFlipped value=0"));
		Frames (flippedGo, flipped, 5, 0.04f);
		// Five 40 ms frames give the sum 1+…+5 = 15 and the same 0.2 s of travel.
		Assert.Equal (-(80 * 0.2f - 40 * 0.04f * 0.04f * 15), First (flipped).position.y, 3);
	}

	[Fact]
	public void RadialEffectPlays () {
		var (go, system, _) = Play (Pex ("vortex", "emitterType value=1", "maxRadius value=100", "minRadius value=10", "rotatePerSecond value=90"));
		Frames (go, system, 10);
		ParticleSystem.Particle p = First (system);
		Assert.Equal (100 - 100 / 1.5f * 0.2f, MathF.Sqrt (p.position.x * p.position.x + p.position.y * p.position.y), 3);
		Assert.Equal ((90 + 90 * 0.2f) * Mathf.Deg2Rad, MathF.Atan2 (-p.position.y, -p.position.x), 4);
	}

	[Theory]
	[InlineData (true)]
	[InlineData (false)]
	public void TimedEffectStopsAndLoops (bool loop) {
		var (go, system, _) = Play (Pex ("fire", "duration value=0.51"), loop, 200);
		// After 26 frames time is 0.52 s, but Update ran before the last Step and saw only 0.50.
		Frames (go, system, 26);
		Assert.True (system.enableEmission);
		Frames (go, system, 1);
		Assert.False (system.enableEmission);
		// The delay counts in real time from the frame that stopped emission: 20 ms, then 40 ms a frame.
		Frames (go, system, 4, 0.04f);
		Assert.False (system.enableEmission);
		// 180 ms of the 200 ms delay have passed; these 100 ms take it past the delay.
		Frames (go, system, 5);
		Assert.Equal (loop, system.enableEmission);
		Assert.Equal (loop, system.time < 0.1f);
	}

	[Fact]
	public void LiveEditReloads () {
		// Enabled before a source is given, it waits for one.
		var (waiting, idle, late) = Play (null);
		// With no source, a frame passes and the system's time stays at zero.
		Frames (waiting, idle, 1);
		late.source = Pex ("fire");
		Frames (waiting, idle, 1);
		Assert.Equal (DT, idle.time, 4);
		var (go, system, effect) = Play (Pex ("fire", "duration value=5"));
		Frames (go, system, 5);
		effect.source = Pex ("smoke", "duration value=5", "maxParticles value=50");
		Frames (go, system, 1);
		Assert.Equal (50 / 1.5f, system.emissionRate, 3);
		// Swapping the asset restarts playback, so time is one frame again.
		Assert.Equal (DT, system.time, 4);
		Frames (go, system, 5);
		effect.loop = true;
		Frames (go, system, 1);
		// Changing loop also restarts it.
		Assert.Equal (DT, system.time, 4);
	}

	[Fact]
	public void ParseFloorsLifespanAndClampsSizes () {
		var (_, system, _) = Play (Pex ("fire", "particleLifeSpan value=0"));
		// A lifespan of 0 is raised to 0.1, so the rate becomes 100 / 0.1 = 1000.
		Assert.Equal (100 / 0.1f, system.emissionRate, 2);
		var (go, sized, _) = Play (Pex ("fire", "startParticleSize value=-10", "finishParticleSize value=-20"));
		Frames (go, sized, 1);
		// Negative sizes are raised to 0.1 before the same 64 to 50 scaling as above.
		Assert.Equal (0.1f / 64 * 50, First (sized).size, 4);
		// A decimal comma in the user's culture changes nothing, and the culture stays.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo) CultureInfo.InvariantCulture.Clone ();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		// The comma culture would misread "1.5" if parsing followed the current culture.
		CultureInfo.CurrentCulture = comma;
		try {
			Assert.Equal (100 / 1.5f, Play (Pex ("fire")).Item2.emissionRate, 3);
			Assert.Same (comma, CultureInfo.CurrentCulture);
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void MissingElementThrows () {
		// Dropping an element the parser reads makes loading throw instead of falling back to a
		// default.
		Assert.Throws<NullReferenceException> (() => Play (Pex ("fire", "maxRadius")));
	}

	[Fact]
	public void EndlessRadialParticleRestartsAtMaxRadius () {
		var (go, system, _) = Play (Pex ("vortex", "emitterType value=1", "particleLifeSpan value=1", "maxRadius value=100", "minRadius value=50"));
		Frames (go, system, 26);
		// After 0.52 s the particle is near the end of its one-second life; one more frame puts it
		// back near the outer radius.
		Assert.Equal (48, -First (system).position.y, 3);
		Frames (go, system, 1);
		Assert.Equal (98, -First (system).position.y, 3);
	}

	[Fact]
	public void AccelerationsPushAwayAndAcross () {
		var (go, system, _) = Play (Pex ("fire", "gravity y=0", "radialAcceleration value=100", "tangentialAcceleration value=100"));
		Frames (go, system, 10);
		// Once the particle has left its start point upwards, radial adds to its speed of 80 and
		// tangential pushes it to the left, across that direction.
		ParticleSystem.Particle p = First (system);
		// Bounds rather than exact values, since these accelerations follow the particle's
		// changing direction.
		Assert.InRange (p.position.x, -2.0f, -1.5f);
		Assert.InRange (p.position.y, 17.5f, 18.0f);
	}
}
