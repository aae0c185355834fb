/*
 * Plays music and sound effects through one scene instance that static methods reach. Music uses
 * its own non-looping AudioSource: FixedUpdate starts the next track whenever it stops. The first
 * soundtrack plays before the game starts, the rest come from a shuffled bag that refills when
 * empty, and a playing track fades out before the switch. Effects take sources from a fixed pool,
 * handed out round-robin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
	protected const int MAX_SOUNDS = 16;
	protected const float fadeTime = 1.0f;
	
	protected static SoundManager instance;

	protected AudioSource music;
	public AudioSource audioSourcePrefab;
	public List<AudioClip> soundtracks = new List<AudioClip>();
	protected List<AudioClip> musicBag = new List<AudioClip>();
	
	protected static float musicVolume;
	protected static float audioVolume;
	
	protected AudioSource[] sources = new AudioSource[MAX_SOUNDS];
	protected Coroutine fadeRot;

	protected int currentSrc = 0;
	
	void Awake()
	{
		instance = this;
		
		music = this.gameObject.AddComponent<AudioSource>();
		music.loop = false;
		music.playOnAwake = false;

		musicVolume = Options.musicVolume.Value;
		audioVolume = Options.audioVolume.Value;

		music.volume = musicVolume;
		
		InitAudioSources();
		ShuffleMusic();
	}

	void ShuffleMusic()
	{
		musicBag.Clear();
		// With more than one track, track 0 is kept out of the bag because it is the pre-game
		// track; with one track, that track is the bag.
		musicBag.AddRange(soundtracks.Count > 1 ? soundtracks.GetRange(1, soundtracks.Count - 1) : soundtracks);

		// Fisher–Yates: each slot swaps with a random slot at or after it, so with 3 clips slot 0
		// picks from 0..2 and slot 1 from 1..2.
		for(int i = 0; i < musicBag.Count; i++) 
		{
			AudioClip tmp = musicBag[i];
			int randomIndex = Random.Range(i, musicBag.Count);
			musicBag[i] = musicBag[randomIndex];
			musicBag[randomIndex] = tmp;
		}
	}
	
	public static float AudioVolume
	{
		get {
			return audioVolume;
		}
		set
		{
			audioVolume = value;
			Options.audioVolume.Value = audioVolume;
		}
	}
	
	public static float MusicVolume
	{
		get {
			return musicVolume;
		}
		set
		{
			musicVolume = value;
			Options.musicVolume.Value = musicVolume;
			
			instance.music.volume = musicVolume;
		}
	}
	
	AudioClip RandomTrack()
	{
		if(musicBag.Count == 0) 
		{
			ShuffleMusic();
		}

		AudioClip chosen = musicBag [0];
		musicBag.RemoveAt (0);

		return chosen;
	}

	void FixedUpdate()
	{
		// During a fade the check is skipped, so the stopped track does not start a second switch.
		if(fadeRot != null) return;

		if(!music.isPlaying)
		{
			NextTrack();
		}
	}

	public static void PlayNextTrack()
	{
		instance.NextTrack();
	}
	
	// Fades between tracks, unless none playing
	void NextTrack()
	{
		if(music.isPlaying)
		{
			// The coroutine fades to zero, stops the music and calls NextTrack again, which then
			// takes the else branch.
			fadeRot = StartCoroutine(FadeForNextTrack());
		}
		else
		{
			AudioClip nextTrack;
			if(!Game.instance || Game.currentPhase == GamePhase.PRE_GAME)
				nextTrack = soundtracks[0];
			else
				nextTrack = RandomTrack();

			music.volume = MusicVolume;
			music.clip = nextTrack;
			music.Play();
		}
	}
	
	IEnumerator FadeForNextTrack()
	{
		float totalTime = 0;
		float startVolume = music.volume;
		
		while(totalTime < fadeTime)
		{
			// Interpolates by the elapsed fraction: at 0.5 s of a 1 s fade, a start volume of 0.8
			// gives 0.4.
			music.volume = Mathf.Lerp(startVolume, 0.0f, totalTime / fadeTime);
			yield return null;
			totalTime += Time.deltaTime;
		}
		
		music.Stop();
		NextTrack();
		fadeRot = null;
	}
	
	void InitAudioSources()
	{	
		for(int i = 0; i < sources.Length; ++i)
		{
			AudioSource cSource = Instantiate(audioSourcePrefab,	 // original
			                                  transform.position, 	 // position
			                                  transform.rotation) as AudioSource; // rotation
			
			cSource.volume = audioVolume;
			cSource.transform.parent = this.transform;
			cSource.loop = false;
			sources[i] = cSource;

		}
	}
	
	public static AudioSource Play(AudioClip clip)
	{
		AudioSource src = NextAudioSource();
		src.volume = audioVolume;
		src.clip = clip;
		src.pitch = 1.0f;
		src.volume = audioVolume;
		src.Play();
		
		return src;
	}

	public static AudioSource PlayVO(AudioClip clip)
	{
		AudioSource src = NextAudioSource();
		src.volume = audioVolume;
		src.clip = clip;
		src.pitch = 1.0f;
		src.volume = audioVolume;
		src.Play();
		
		return src;
	}
	
	public static AudioSource FXSound(AudioClip clip)
	{
		AudioSource src = NextAudioSource();
		src.clip = clip;
		// Pitch is drawn from 0.95–1.0 and volume is scaled by 0.8–1.0, so repeated effects vary
		// slightly.
		src.pitch = Random.Range(0.95f, 1.0f);
		src.volume = audioVolume * Random.Range(0.8f, 1.0f);
		src.loop = false;
		src.Play();
		
		return src;
	}
	
	/// <summary>
	/// Starts at the last source handed out and walks forward with wraparound to the first one not
	/// playing, which becomes currentSrc. If every source is busy, it stops and reuses the one just
	/// before currentSrc, leaving currentSrc unchanged. Example: with 16 sources, all busy and
	/// currentSrc 5, source 4 is stopped and returned.
	/// </summary>
	protected static AudioSource NextAudioSource()
	{
		int index = instance.currentSrc;
		AudioSource[] sources = instance.sources;
		
		while(sources[index].isPlaying)
		{
			++index;
			if(index >= sources.Length) index = 0;
			if(index == instance.currentSrc)
			{
				--index;
				if(index < 0) index = sources.Length - 1;
				sources[index].Stop();
				return sources[index];
			}
		}
		
		instance.currentSrc = index;
		return sources[index];
	}
}
