/*
 * Plays a 2D particle effect described by an XML text asset through the GameObject's Unity
 * ParticleSystem, simulating each particle itself. Initialize parses the asset into the m-prefixed
 * settings and allocates two parallel pools of mMaxNumParticles entries. Restart seeds every
 * pooled particle with random values and replays the engine system. Each LateUpdate reads the
 * engine's live particles, advances the matching DravarexParticle by the frame time in gravity or
 * radial mode, and writes position, rotation, color and size back. Update reloads when the source
 * asset or loop flag changes, and stops emission after the duration, restarting after loopDelay
 * when looping.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

/// <summary>
/// Edit-mode execution makes OnEnable, Update and LateUpdate run in the editor too, so the effect
/// plays without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class ObroVia : MonoBehaviour {
	private const byte			EMITTER_TYPE_GRAVITY = 0;
	/// <summary>
	/// mEmitterType is only ever compared against this value, so any other number parsed from the
	/// file takes the gravity path.
	/// </summary>
	private const byte			EMITTER_TYPE_RADIAL = 1;
	private const int			DEFAULT_TEXTURE_WIDTH = 64;
	private const float			STEP_TIME = 1.0f / 60.0f;
	
	public TextAsset source;
	public bool loop = false;
	/// <summary>
	/// Pause in milliseconds between the end of emission and the next Restart, used only while loop
	/// is set.
	/// </summary>
	public int loopDelay = 1000;
	/// <summary>
	/// Set once the first Initialize has run; LateUpdate does nothing until then, and OnEnable
	/// skips repeat setup.
	/// </summary>
	private bool initialized = false;
	private bool oldLoop;
	/// <summary>
	/// Milliseconds since emission stopped, compared against loopDelay in Update.
	/// </summary>
	private float loopCounter;
	
	/// <summary>
	/// Stays empty until the first Update with a source records its name; a later, different name
	/// triggers a reload.
	/// </summary>
	private string oldSourceName = "";
	/// <summary>
	/// Lets the first timed frame only store loop in oldLoop instead of treating it as a change.
	/// </summary>
	private bool oldLoopSet = false;
	
	private int textureWidth = DEFAULT_TEXTURE_WIDTH;	// width of the texture: used for size compensation
	
	private bool mFlipVertical;
	
	private int mEmitterType;
	
	private float mEmitterXVariance;
	private float mEmitterYVariance;

	private float mDuration;

	/// <summary>
	/// Pool size for both particle arrays, and the numerator of the emission rate.
	/// </summary>
	private int mMaxNumParticles;
	
	private float mLifespan;
	private float mLifespanVariance;
	
	private float mStartSize;
	private float mStartSizeVariance;
	private float mEndSize;
	private float mEndSizeVariance;
	
	/// <summary>
	/// Used as the gravity-mode launch direction and as the radial-mode starting angle, each with
	/// its variance.
	/// </summary>
	private float mEmitAngle;
	private float mEmitAngleVariance;
	
	private float mStartRotation;
	private float mStartRotationVariance;
	private float mEndRotation;
	private float mEndRotationVariance;
	
	private float mSpeed;
	private float mSpeedVariance;

	private float mGravityX;
	private float mGravityY;
	private float mRadialAcceleration;
	private float mRadialAccelerationVariance;
	private float mTangentialAcceleration;
	private float mTangentialAccelerationVariance;

	/// <summary>
	/// Radial mode only: particles start near mMaxRadius from the origin and are retired once they
	/// fall below mMinRadius.
	/// </summary>
	private float mMaxRadius;
	private float mMaxRadiusVariance;
	private float mMinRadius;
	private float mMinRadiusVariance;
	private float mRotatePerSecond;
	private float mRotatePerSecondVariance;
	
	private Color mStartColor;
	private Color mStartColorVariance;
	private Color mEndColor;
	private Color mEndColorVariance;
	
	private int mBlendFuncSource;
	private int mBlendFuncDestination;

	// render things (Unity)
	private ParticleSystem.Particle[] uParticles;
	
	// custom particles
	private DravarexParticle[] iParticles;
	
	private void Start () {
	}
	
	// [NOTE] manual initialize
	void Initialize () {
		// Caps the frame delta Unity reports at 0.1 seconds, so one long frame cannot push every
		// particle a large step.
		Time.maximumDeltaTime = 0.1f;
		// Hides the engine ParticleSystem from the Inspector because its emission settings are
		// driven from here.
		gameObject.GetComponent<ParticleSystem>().hideFlags = HideFlags.HideInInspector;
		textureWidth = DEFAULT_TEXTURE_WIDTH;
		
		// The file's numbers always use a point as their decimal separator.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// The finally restores the caller's culture even when Parse throws on an incomplete or
		// malformed file.
		try {
			Parse ();
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
		// The pools are allocated only after Parse, because their size comes from the file's
		// maxParticles; a reload replaces both arrays.
		uParticles = new ParticleSystem.Particle[mMaxNumParticles];
		iParticles = new DravarexParticle[mMaxNumParticles];
		
		for (int i = 0; i < mMaxNumParticles; i++) {
			iParticles[i] = new DravarexParticle ();
		}
			
		GetComponent<ParticleSystem>().startLifetime = mLifespan;
		// Emitting mMaxNumParticles per lifespan keeps the pool roughly full: 100 particles with a
		// 2 second lifespan gives 50 per second.
		GetComponent<ParticleSystem>().emissionRate = mMaxNumParticles / mLifespan;
	}
	
	void OnEnable(){
		// Setup runs once and only when a source is assigned; without one this returns and Update
		// retries every frame.
		if (!initialized && source != null) {
			initialized = true;
			Initialize ();
			Restart();
		}
	}
	
	void Update () {
		// A source given after the component was enabled starts the effect here.
		if (!initialized) {
			OnEnable ();
		}

		// The first name seen is only recorded, because OnEnable already loaded that asset; any
		// later change reloads, restarts and skips the rest of this frame.
		if (source != null && source.name != oldSourceName) {
			if (oldSourceName.Length > 0) {
				oldSourceName = source.name;
				Initialize();
				Restart ();
				return;
			} else {
				oldSourceName = source.name;
			}
		}

		// A duration of zero or less means continuous emission, so the stop and loop handling
		// below applies only to timed effects.
		if (mDuration > 0.0f) {
			if (!oldLoopSet) {
				oldLoopSet = true;
				oldLoop = loop;
			} else {
				if (loop != oldLoop) {
					oldLoop = loop;
					Initialize();
					Restart ();
					return;
				}
			}
			
			// Emission is switched off once the engine's playback time passes the duration;
			// checking enableEmission makes this happen once per run and starts the loop counter
			// from zero.
			if (GetComponent<ParticleSystem>().time > mDuration && GetComponent<ParticleSystem>().enableEmission) {
				GetComponent<ParticleSystem>().enableEmission = false;
				if (loop) {
					loopCounter = 0;
				}
			}
			
			if (loop && GetComponent<ParticleSystem>().enableEmission == false) {
				// The counter is in milliseconds to match loopDelay, and it advances by the frame's
				// time once per frame. For example, a frame of 0.02 adds 20, so a delay of 1000
				// takes about 50 frames.
				loopCounter += Time.deltaTime * 1000;
				// Restart turns emission back on, so this branch stays idle until the next
				// duration runs out.
				if (loopCounter > loopDelay) {
					Restart ();
				}
			}
		}
	}
	
	/// <summary>
	/// Seeds every pooled particle first, then stops and clears the engine system so it replays
	/// from time zero with no leftover particles and emission on.
	/// </summary>
	void Restart () {
		for (int i = 0; i < mMaxNumParticles; ++i) {
			iParticles[i].Reset ();
			InitParticle (iParticles[i]);
		}

		GetComponent<ParticleSystem>().Stop();
		GetComponent<ParticleSystem>().Clear();
		GetComponent<ParticleSystem>().time = 0.0f;
		GetComponent<ParticleSystem>().enableEmission = true;
		GetComponent<ParticleSystem>().Play();
	}
	
	void LateUpdate () {
		if (!initialized) {
			return;
		}
		int i = 0;
		
		// Engine slot i is paired with iParticles[i]. The count cannot exceed the pool size
		// because uParticles has exactly mMaxNumParticles entries.
		int count = GetComponent<ParticleSystem>().GetParticles (uParticles);
		
		float passedTime = Time.deltaTime;
		while (i < count) {
			DravarexParticle p = iParticles[i];
			UpdateParticle (p, passedTime);
			// A particle that was just reset without being reseeded has active false and time
			// zero, so it is hidden with size zero instead of drawn at the origin; for timed
			// effects it stays hidden until Restart.
			if (!p.active && p.currentTime == 0.0f) {
				uParticles[i].size = 0.0f;
			} else {
				// Only the Y axis is mirrored when mFlipVertical is set, and z is always zero.
				uParticles[i].position = new Vector3 (p.x, mFlipVertical ? -p.y : p.y, 0.0f);
				uParticles[i].rotation = p.rotation;
				uParticles[i].color = p.color; // Color32
				// scale is size divided by textureWidth, so with the default width of 64 a start
				// size of 32 gives scale 0.5 and a drawn size of 25.
				uParticles[i].size = p.scale * 50;
				
				// A negative scale, possible when scaleDelta is negative, is drawn as zero size.
				if (uParticles[i].size < 0.0f) {
					uParticles[i].size = 0.0f;
				}
			}
			i++;
		}
		
		// Writing back count entries keeps the engine's own particle lifetimes; only appearance
		// and position are overridden.
		GetComponent<ParticleSystem>().SetParticles (uParticles, count);
	}
	
	/// <summary>
	/// Advances one particle by passedTime seconds. An expired particle is reset and, for
	/// continuous effects, reseeded; in gravity mode that ends this call, while radial mode goes on
	/// to step it in the same call.
	/// </summary>
	void UpdateParticle (DravarexParticle particle, float passedTime) {
		if (particle.currentTime >= particle.totalTime) {
			if (mEmitterType != EMITTER_TYPE_RADIAL) {
				particle.Reset ();
				if (mDuration <= 0) {
					InitParticle (particle);
				}
				return;
			} else {
				particle.Reset ();
				if (mDuration <= 0) {
					InitParticle (particle);
				}
			}
		}
		
		if (!particle.active) {
			particle.active = true;
		}
		
		particle.currentTime += passedTime;

		// Radial mode ignores velocity: the angle grows by emitRotationDelta and the radius
		// shrinks by emitRadiusDelta each second, and the position is the negated polar point.
		if (mEmitterType == EMITTER_TYPE_RADIAL) {
			particle.emitRotation += particle.emitRotationDelta * passedTime;
			particle.emitRadius -= particle.emitRadiusDelta * passedTime;
		
			particle.x = -Mathf.Cos (particle.emitRotation) * particle.emitRadius;
			particle.y = -Mathf.Sin (particle.emitRotation) * particle.emitRadius;
			
			// Falling below mMinRadius retires the particle early by pushing currentTime past
			// totalTime, so the next call resets it.
			if (particle.emitRadius < mMinRadius) {
				particle.currentTime = particle.totalTime + 1.0f;
			}
		} else {
			// Offsets are measured from startX, startY; the distance is floored at 0.01 so the
			// unit vector stays finite at that point.
			float distanceX = particle.x - particle.startX;
			float distanceY = particle.y - particle.startY;
		
			float distanceScalar = Mathf.Sqrt (distanceX * distanceX + distanceY * distanceY);
			if (distanceScalar < 0.01f) {
				distanceScalar = 0.01f;
			}
		
			float normalX = distanceX / distanceScalar;
			float normalY = distanceY / distanceScalar;
		
			float radialX = normalX;
			float radialY = normalY;
			normalX *= particle.radialAcceleration;
			normalY *= particle.radialAcceleration;
		
			// The tangential direction is the radial unit vector turned a quarter turn: a normal
			// of (0.6, 0.8) gives (-0.8, 0.6), then scaled by tangentialAcceleration.
			float newY = radialX;
			radialX = -radialY * particle.tangentialAcceleration;
			radialY = newY * particle.tangentialAcceleration;
		
			// Velocity is updated first and the position then moves with the new velocity.
			particle.velocityX += passedTime * (mGravityX + normalX + radialX);
			particle.velocityY += passedTime * (mGravityY + normalY + radialY);
			particle.x += particle.velocityX * passedTime;
			particle.y += particle.velocityY * passedTime;
		}
		
		// Scale, rotation and color change linearly at rates fixed in InitParticle, reaching their
		// end values when currentTime reaches totalTime.
		particle.scale += particle.scaleDelta * passedTime;
		particle.rotation += particle.rotationDelta * passedTime;
		particle.color.r += particle.colorDelta.r * passedTime;
		particle.color.g += particle.colorDelta.g * passedTime;
		particle.color.b += particle.colorDelta.b * passedTime;
		particle.color.a += particle.colorDelta.a * passedTime;
	}
	
	/// <summary>
	/// Each setting is its base plus its variance times a uniform value in [-1, 1], so a lifespan
	/// of 2 with variance 0.5 yields 1.5 to 2.5 seconds.
	/// </summary>
	void InitParticle (DravarexParticle particle) {
		float lifespan = mLifespan + mLifespanVariance * (Random.value * 2.0f - 1.0f);
		
		particle.currentTime = 0.0f;
		particle.totalTime = lifespan > 0.0f ? lifespan : 0.0f;
		
		// A non-positive lifespan leaves totalTime at zero, so the next update expires the
		// particle at once; returning here also keeps lifespan out of the divisions below.
		if (lifespan <= 0.0f) {
			return;
		}
		
		particle.x = mEmitterXVariance * (Random.value * 2.0f - 1.0f);
		particle.y = mEmitterYVariance * (Random.value * 2.0f - 1.0f);
		
		float emitAngle = mEmitAngle + mEmitAngleVariance * (Random.value * 2.0f - 1.0f);
		float speed = mSpeed + mSpeedVariance * (Random.value * 2.0f - 1.0f);
		
		particle.velocityX = speed * Mathf.Cos (emitAngle);
		particle.velocityY = speed * Mathf.Sin (emitAngle);

		particle.emitRadius = mMaxRadius + mMaxRadiusVariance * (Random.value * 2.0f - 1.0f);
		// The shrink rate uses mMaxRadius, not the randomized radius: a max radius of 100 with a 2
		// second lifespan shrinks by 50 per second.
		particle.emitRadiusDelta = mMaxRadius / lifespan;
		particle.emitRotation = mEmitAngle + mEmitAngleVariance * (Random.value * 2.0f - 1.0f);
		particle.emitRotationDelta = mRotatePerSecond + mRotatePerSecondVariance * (Random.value * 2.0f - 1.0f);
		
		particle.radialAcceleration = mRadialAcceleration + mRadialAccelerationVariance * (Random.value * 2.0f - 1.0f);
		particle.tangentialAcceleration = mTangentialAcceleration + mTangentialAccelerationVariance * (Random.value * 2.0f - 1.0f);
		
		float startSize = mStartSize + mStartSizeVariance * (Random.value * 2.0f - 1.0f);
		float endSize = mEndSize + mEndSizeVariance * (Random.value * 2.0f - 1.0f);
		
		// Both sizes are floored at 0.1 before the per-second size rate is derived from them.
		if (startSize < 0.1f) {
			startSize = 0.1f;
		}

		if (endSize < 0.1f) {
			endSize = 0.1f;
		}
		
		particle.scale = startSize / textureWidth;
		// Start 32, end 64, lifespan 2 and width 64 give ((64 - 32) / 2) / 64 = 0.25 per second.
		particle.scaleDelta = ((endSize - startSize) / lifespan) / textureWidth;
		
		particle.color.r = mStartColor.r;
		particle.color.g = mStartColor.g;
		particle.color.b = mStartColor.b;
		particle.color.a = mStartColor.a;
		
		// Variance is applied per channel only when nonzero, so zero-variance channels use no
		// random draw.
		if (mStartColorVariance.r != 0.0f) {
			particle.color.r += mStartColorVariance.r * (Random.value * 2.0f - 1.0f);
		}

		if (mStartColorVariance.g != 0.0f) {
			particle.color.g += mStartColorVariance.g * (Random.value * 2.0f - 1.0f);
		}

		if (mStartColorVariance.b != 0.0f) {
			particle.color.b += mStartColorVariance.b * (Random.value * 2.0f - 1.0f);
		}

		if (mStartColorVariance.a != 0.0f) {
			particle.color.a += mStartColorVariance.a * (Random.value * 2.0f - 1.0f);
		}

		float endColorR = mEndColor.r;
		float endColorG = mEndColor.g;
		float endColorB = mEndColor.b;
		float endColorA = mEndColor.a;
		
		if (mEndColorVariance.r != 0.0f) {
			endColorR += mEndColorVariance.r * (Random.value * 2.0f - 1.0f);
		}

		if (mEndColorVariance.g != 0.0f) {
			endColorG += mEndColorVariance.g * (Random.value * 2.0f - 1.0f);
		}

		if (mEndColorVariance.b != 0.0f) {
			endColorB += mEndColorVariance.b * (Random.value * 2.0f - 1.0f);
		}

		if (mEndColorVariance.a != 0.0f) {
			endColorA += mEndColorVariance.a * (Random.value * 2.0f - 1.0f);
		}

		// Each channel's rate makes the color reach the randomized end color exactly at lifespan.
		particle.colorDelta.r = (endColorR - particle.color.r) / lifespan;
		particle.colorDelta.g = (endColorG - particle.color.g) / lifespan;
		particle.colorDelta.b = (endColorB - particle.color.b) / lifespan;
		particle.colorDelta.a = (endColorA - particle.color.a) / lifespan;
		
		float startRotation = mStartRotation + mStartRotationVariance * (Random.value * 2.0f - 1.0f);
		float endRotation = mEndRotation + mEndRotationVariance * (Random.value * 2.0f - 1.0f);

		particle.rotation = startRotation;
		particle.rotationDelta = (endRotation - startRotation) / lifespan;
	}
	
	/// <summary>
	/// Reads the first element of each named tag; a missing tag or attribute makes the lookup yield
	/// null and the access throw, aborting Initialize.
	/// </summary>
	private void Parse () {
		XmlDocument xmlDoc = new XmlDocument ();
		xmlDoc.LoadXml (source.text);

		XmlNodeList elemList = xmlDoc.GetElementsByTagName ("texture");
		string textureName = elemList [0].Attributes ["name"].Value;
		string textureData = elemList [0].Attributes ["data"].Value;

		elemList = xmlDoc.GetElementsByTagName ("yCoordFlipped");
		// mFlipVertical is set only when the file's value is exactly "0".
		mFlipVertical = elemList [0].Attributes ["value"].Value == "0";

		elemList = xmlDoc.GetElementsByTagName ("sourcePositionVariance");
		// Convert.ToSingle parses with the current culture, which Initialize sets to the invariant one.
		mEmitterXVariance = System.Convert.ToSingle (elemList [0].Attributes ["x"].Value);
		mEmitterYVariance = System.Convert.ToSingle (elemList [0].Attributes ["y"].Value);

		elemList = xmlDoc.GetElementsByTagName ("speed");
		mSpeed = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList = xmlDoc.GetElementsByTagName ("speedVariance");
		mSpeedVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		
		elemList = xmlDoc.GetElementsByTagName ("particleLifeSpan");
		// The lifespan is floored at 0.1 seconds, which Initialize relies on when dividing the
		// particle count by it.
		mLifespan = Mathf.Max (0.1f, System.Convert.ToSingle (elemList [0].Attributes ["value"].Value));
		elemList = xmlDoc.GetElementsByTagName ("particleLifespanVariance");
		mLifespanVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);

		elemList = xmlDoc.GetElementsByTagName ("angle");
		// Angles in the file are degrees and are stored as radians for Mathf.Cos and Mathf.Sin.
		mEmitAngle = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList = xmlDoc.GetElementsByTagName ("angleVariance");
		mEmitAngleVariance = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);

		elemList = xmlDoc.GetElementsByTagName ("gravity");
		mGravityX = System.Convert.ToSingle (elemList [0].Attributes ["x"].Value);
		mGravityY = System.Convert.ToSingle (elemList [0].Attributes ["y"].Value);

		elemList 	= xmlDoc.GetElementsByTagName ("radialAcceleration");
		mRadialAcceleration = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("tangentialAcceleration");
		mTangentialAcceleration = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("radialAccelVariance");
		mRadialAccelerationVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("tangentialAccelVariance");
		mTangentialAccelerationVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);

		elemList 	= xmlDoc.GetElementsByTagName ("startColor");
		float colorR = System.Convert.ToSingle (elemList [0].Attributes ["red"].Value);
		float colorG = System.Convert.ToSingle (elemList [0].Attributes ["green"].Value);
		float colorB = System.Convert.ToSingle (elemList [0].Attributes ["blue"].Value);
		float colorA = System.Convert.ToSingle (elemList [0].Attributes ["alpha"].Value);
		mStartColor = new Color (colorR, colorG, colorB, colorA);
		elemList 	= xmlDoc.GetElementsByTagName ("startColorVariance");
		float colorVarR = System.Convert.ToSingle (elemList [0].Attributes ["red"].Value);
		float colorVarG = System.Convert.ToSingle (elemList [0].Attributes ["green"].Value);
		float colorVarB = System.Convert.ToSingle (elemList [0].Attributes ["blue"].Value);
		float colorVarA = System.Convert.ToSingle (elemList [0].Attributes ["alpha"].Value);
		mStartColorVariance = new Color (colorVarR, colorVarG, colorVarB, colorVarA);
		
		elemList 	= xmlDoc.GetElementsByTagName ("finishColor");
		float colorR2 = System.Convert.ToSingle (elemList [0].Attributes ["red"].Value);
		float colorG2 = System.Convert.ToSingle (elemList [0].Attributes ["green"].Value);
		float colorB2 = System.Convert.ToSingle (elemList [0].Attributes ["blue"].Value);
		float colorA2 = System.Convert.ToSingle (elemList [0].Attributes ["alpha"].Value);
		mEndColor = new Color (colorR2, colorG2, colorB2, colorA2);
		elemList 	= xmlDoc.GetElementsByTagName ("finishColorVariance");
		float colorVarR2 = System.Convert.ToSingle (elemList [0].Attributes ["red"].Value);
		float colorVarG2 = System.Convert.ToSingle (elemList [0].Attributes ["green"].Value);
		float colorVarB2 = System.Convert.ToSingle (elemList [0].Attributes ["blue"].Value);
		float colorVarA2 = System.Convert.ToSingle (elemList [0].Attributes ["alpha"].Value);
		mEndColorVariance = new Color (colorVarR2, colorVarG2, colorVarB2, colorVarA2);
	
		
		elemList 	= xmlDoc.GetElementsByTagName ("maxParticles");
		// Parsed with Convert.ToInt32, so a fractional value such as 100.5 throws a
		// FormatException instead of rounding.
		mMaxNumParticles = System.Convert.ToInt32 (elemList [0].Attributes ["value"].Value);

		elemList 	= xmlDoc.GetElementsByTagName ("startParticleSize");
		mStartSize = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("startParticleSizeVariance");
		mStartSizeVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);

		elemList 	= xmlDoc.GetElementsByTagName ("finishParticleSize");
		mEndSize = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("finishParticleSizeVariance");
		mEndSizeVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		
		elemList 	= xmlDoc.GetElementsByTagName ("duration");
		mDuration = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		
		elemList 	= xmlDoc.GetElementsByTagName ("emitterType");
		mEmitterType = System.Convert.ToInt32 (elemList [0].Attributes ["value"].Value);
		
		elemList 	= xmlDoc.GetElementsByTagName ("maxRadius");
		mMaxRadius = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("maxRadiusVariance");
		mMaxRadiusVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("minRadius");
		mMinRadius = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("minRadiusVariance");
		mMinRadiusVariance = System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		
		elemList 	= xmlDoc.GetElementsByTagName ("rotatePerSecond");
		mRotatePerSecond = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("rotatePerSecondVariance");
		mRotatePerSecondVariance = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		
		elemList 	= xmlDoc.GetElementsByTagName ("blendFuncSource");
		mBlendFuncSource = System.Convert.ToInt32 (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("blendFuncDestination");
		mBlendFuncDestination = System.Convert.ToInt32 (elemList [0].Attributes ["value"].Value);
		
	
		
		elemList 	= xmlDoc.GetElementsByTagName ("rotationStart");
		mStartRotation = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("rotationStartVariance");
		mStartRotationVariance = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("rotationEnd");
		mEndRotation = Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
		elemList 	= xmlDoc.GetElementsByTagName ("rotationEndVariance");
		mEndRotationVariance= Mathf.Deg2Rad * System.Convert.ToSingle (elemList [0].Attributes ["value"].Value);
	}
}

/// <summary>
/// Mutable state for one simulated particle, held in the ObroVia pool and reused through Reset and
/// InitParticle.
/// </summary>
public class DravarexParticle {
	public bool active;
	public float x;
	public float y;
	public float scale;
	public float rotation;
	public Color color;
	
	/// <summary>
	/// The particle expires once currentTime reaches totalTime.
	/// </summary>
	public float currentTime;
	public float totalTime;
	
	/// <summary>
	/// Origin for the gravity-mode radial and tangential directions; Reset leaves it untouched.
	/// </summary>
	public float startX;
	public float startY;
	
	// phisycs
	public float velocityX;
	public float velocityY;
	
	// emitter
	public float emitRadius;
	public float emitRadiusDelta;
	public float emitRotation;
	public float emitRotationDelta;
	
	public float radialAcceleration;
	public float tangentialAcceleration;

	public Color colorDelta = Color.white;
	public float rotationDelta;
	public float scaleDelta;
	
	public DravarexParticle () {
		Reset ();
	}
	
	/// <summary>
	/// Clears only position, appearance and timing; velocity, accelerations and deltas keep their
	/// values until InitParticle overwrites them. A totalTime of 1 with currentTime 0 means a reset
	/// particle is not yet expired.
	/// </summary>
	public void Reset () {
		active = false;
		x = 0.0f;
		y = 0.0f;
		scale = 0.0f;
		rotation = 0.0f;
		color = Color.black;
		currentTime = 0.0f;
		totalTime = 1.0f;
	}
}
