/*
 * Keeps one audio player alive for the whole game: the first instance becomes the static instance
 * and survives scene loads, and any later one destroys its own object. Gameplay code sends clips
 * to one of four effect sources or to the music source. Mute states come from the SoundFXOn and
 * MusicOn PlayerPrefs keys.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
	public static SoundManager instance = null;
	public AudioSource efxSource;					
	public AudioSource efxSource2;
	public AudioSource musicSource;
	public AudioSource matchSoundSource;
	public AudioSource bonusSoundSource;
	public float lastMatchTime;
	public float currentMatchTime;
	public float lowPitchRange = 0.9f;			
	public float highPitchRange = 1.1f;
	public float lastPitch = 0.9f;
	public float pitchIncrease = 0.05f;

	void Awake ()
	{			
		if (instance == null)
			instance = this;			
		else if (instance != this)			
			Destroy (gameObject);			
		
		// This still runs for a duplicate, because Unity defers Destroy until the end of the
		// frame.
		DontDestroyOnLoad (gameObject);
		GetPlayerSettings ();
	}	
	public void PlaySingle(AudioClip clip)
	{		
		efxSource.clip = clip;		
		efxSource.Play ();
	}


	public void PlaySecondaryFX(AudioClip clip)
	{
		efxSource2.clip = clip;
		efxSource2.Play ();
	}

	public void PlayBonusSound(AudioClip clip)
	{
		bonusSoundSource.clip = clip;
		bonusSoundSource.Play();
	}

	/// <summary>
	/// Leaves efxSource at the random pitch, so a later PlaySingle on the same source also plays at
	/// that pitch.
	/// </summary>
	public void PlayRandomized (AudioClip clip)
	{
		float randomPitch = Random.Range (lowPitchRange, highPitchRange);
		efxSource.pitch = randomPitch;
		efxSource.clip = clip;
		efxSource.Play ();
	}

	/// <summary>
	/// Matches more than 2 seconds apart get a fresh random pitch between 0.9 and 1.1. Quicker
	/// matches rise by 0.05 each time and wrap back to 1 once past 2. For example, 1.00 is followed
	/// by 1.05 and then 1.10.
	/// </summary>
	public void PlayMatchSound(AudioClip clip)
	{
		lastMatchTime = currentMatchTime;
		currentMatchTime = Time.time;

		if (currentMatchTime - lastMatchTime > 2f)
		{
			float randomPitch = Random.Range (lowPitchRange, highPitchRange);
			matchSoundSource.pitch = randomPitch;
			lastPitch = randomPitch;
			matchSoundSource.clip = clip;
			matchSoundSource.Play ();
		
		}
		else
		{
			float nextPitch = lastPitch + pitchIncrease;
			if (nextPitch > 2f)
			{
				nextPitch = 1f;
			}

			matchSoundSource.pitch = nextPitch;
			lastPitch = nextPitch;
			matchSoundSource.clip = clip;
			matchSoundSource.Play ();
		}
	}

	/// <summary>
	/// A missing key is only created with the value 1, and the mute flags are left as they are. An
	/// existing key with value 0 mutes the matching sources.
	/// </summary>
	public void GetPlayerSettings ()
	{
		if (!PlayerPrefs.HasKey("SoundFXOn"))
		{
			PlayerPrefs.SetInt ("SoundFXOn", 1);
			PlayerPrefs.Save ();
		}
		else
		{
			if (PlayerPrefs.GetInt("SoundFXOn") == 0)
			{
				efxSource.mute = true;
				efxSource2.mute = true;
				matchSoundSource.mute = true;
				bonusSoundSource.mute = true;
			}
			else
			{
				efxSource.mute = false;
				efxSource2.mute = false;
				matchSoundSource.mute = false;
				bonusSoundSource.mute = false;
			}
		}

		if (!PlayerPrefs.HasKey("MusicOn"))
		{
			PlayerPrefs.SetInt ("MusicOn", 1);
			PlayerPrefs.Save ();
		}
		else
		{
			if (PlayerPrefs.GetInt("MusicOn") == 0)
				musicSource.mute = true;
			else
				musicSource.mute = false;
		}
	}
}
