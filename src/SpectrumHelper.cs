/*
 * Reads the audio source's spectrum and turns peaks into rhythm beats that emit particles and
 * raise OnRhythm. Update calls Spectrum only while onActionOnRhythm is on and at least one listed
 * particle system is active. Spectrum samples the left channel at a stride, scales the peak by
 * sensibility, and counts a beat when it beats a decaying threshold kept in highestLastValue.
 * After a beat, sampling pauses for maxInterval seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

public class SpectrumHelper : MonoBehaviour
{
	public AudioSource audioSource;

	[Space(10)]
	[Tooltip("FFTWindow to use, it is a type of filter. Rectangular = Very Low filter, BlackmanHarris = Very High filter. Recommended = Blackman")]
	public FFTWindow method = FFTWindow.Blackman;
	/// <summary>
	/// Half of this is the number of bins sampled; with defaults, 64 samples at stride 5 read
	/// indices 0 to 315, which must stay below channelValue.
	/// </summary>
	public int spectrumQuantity = 128;
	/// <summary>
	/// Sample count passed to GetSpectrumData, which Unity requires to be a power of two from 64 to
	/// 8192.
	/// </summary>
	int channelValue = 2048;
	private int halfValue;
	private float highestValue;
	/// <summary>
	/// Beat threshold: raised to each new peak, lowered by maxInterval * 0.1 on every non-beat call
	/// (0.005 with defaults), and never below minSensibility.
	/// </summary>
	public float highestLastValue;


	[Tooltip("Rhythm Particles Interval Time (Recommended: 0.05 Seconds).")]
	[Range(0.01f, 1.0f)]
	public float maxInterval = 0.05f;
	[Tooltip("Rhythm Sensibility, highter values is equal to more particles. Recommended: 5")]
	[Range(0.0f, 20.0f)]
	public float sensibility = 5.0f;
	[Range(1, 20)]
	public int musicDataScale = 5;
	[Tooltip("Rhythm Minimum Sensibility. This don't need to change, use Rhythm Sensibility instead. Recommended: 1.5")]
	[Range(0.1f, 2.0f)]
	public float minSensibility = 1.5f;
	/// <summary>
	/// Starts at zero, so the first Spectrum call samples at once.
	/// </summary>
	private float remainingRhythmParticlesTime;

	// Rhythm
	private bool rhythmSurpassed;

	// ON RHYTHM
	[Space(10)]
	public bool onRhythmEmit = true;
	[Tooltip("Default on ParticleSystem Emit")]
	[Range(0.0f, 100.0f)]
	public float minEmit = 5.0f;
	[Tooltip("Scale on ParticleSystem Emit")]
	[Range(0.0f, 100.0f)]
	public float scaleEmit = 100.0f;
	public List<ParticleSystem> particleList = new List<ParticleSystem>();

	// ON ACTION
	public bool onActionOnRhythm = true;

	// Rhythm event
	[System.Serializable]
	public class StartEvent : UnityEvent {}

	[Tooltip("Event on Rhythm Surpassed")]
	[SerializeField]
	private StartEvent m_RhythmEvent = new StartEvent();
	public StartEvent OnRhythm 
	{
		get { return m_RhythmEvent; }
		set { m_RhythmEvent = value; }
	}

	// INSTANCE
	public static SpectrumHelper instance;

	/// <summary>
	/// Computed once here, so spectrumQuantity changes after Awake are not picked up.
	/// </summary>
	void Awake ()
	{
		//Fix HalfValue
		halfValue = spectrumQuantity / 2;

		// INSTANCE
		instance = this;
	}

	//Update
	void Update ()
	{
		// Check flag, only allow spectrum while screen is avaialble
		if(onActionOnRhythm)
		{
			// Check available
			if (particleList.Any(x => x.gameObject.activeSelf))
			{
				Spectrum ();
			}
		}
	}

	//Spectrum Analyzer
	public void Spectrum ()
	{
		// Check interval
		if (remainingRhythmParticlesTime <= 0.0f)
		{
			// Only the left channel feeds the sampled data below.
			float[] left = audioSource.GetSpectrumData (channelValue, 0, method);
			float[] right = audioSource.GetSpectrumData (channelValue, 1, method);

			List<float> data = new List<float> ();
			for (int i = 0; i < halfValue; i++)
			{
				int index = (i * musicDataScale);
				data.Add (left [index]);
			}
				
			// Example: a left-channel peak of 0.4 times sensibility 5 gives 2.0, which beats the
			// 1.5 floor and counts as a beat.
			highestValue = Mathf.Max(data.ToArray()) * sensibility;

			if (highestValue > highestLastValue)
			{
				// Set
				rhythmSurpassed = true;

				// Highest
				highestLastValue = highestValue;
			}

			// Check flag
			if (onActionOnRhythm && rhythmSurpassed && OnRhythm != null)
			{
				// Invoke event OnRhythm
				OnRhythm.Invoke();
			}
		}
		
		// On rhythm emit
		if(onRhythmEmit)
		{
			// Add particles on Rhythm event
			foreach(ParticleSystem p in particleList)
			{
				// Validate particle instance
				if (p.gameObject.activeSelf)
				{
					// Runs on every call, including while sampling is paused, using the last
					// highestValue; 2.0 * 5 * 100 emits 1000 particles, with the cast dropping any
					// fraction.
					p.Emit((int)(highestValue * minEmit * scaleEmit));
				}
			}
		}

		// Check state
		if(rhythmSurpassed)
		{
			//Reset - Set Values
			rhythmSurpassed = false;

			// A beat resets the wait to maxInterval; the else branch then counts it down by frame
			// time until sampling resumes at zero or below.
			remainingRhythmParticlesTime = maxInterval;
		}
		else
		{
			// Count Decrement
			highestLastValue -= (maxInterval * 0.1f);

			// Check value
			if (highestLastValue < minSensibility)
			{
				highestLastValue = minSensibility;
			}

			// Prepare for next check
			remainingRhythmParticlesTime -= Time.deltaTime;
		}
	}

	// Get highest value
	public static float GetSpectrumHighest()
	{
		// Both static getters read the single shared instance, which Awake sets.
		return instance.highestValue;
	}

	// Get highest value
	public static float GetSpectrumHighestOnSurpassed()
	{
		// rhythmSurpassed is cleared at the end of the same Spectrum call that set it, so this
		// returns non-zero only while Spectrum runs, such as from an OnRhythm listener.
		if(instance.rhythmSurpassed)
		{
			return instance.highestValue;
		}

		return 0.0f;
	}

	// On/off on action on Rhythm
	public void ToggleOnActionOnRhythm(UnityEngine.UI.Toggle toggle)
	{
		// Wired to a UI Toggle; turning it off stops Update from calling Spectrum at all.
		onActionOnRhythm = toggle.isOn;
	}
}
