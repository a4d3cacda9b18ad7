/*
 * Singleton audio player that preloads every named clip from Resources/Sounds into its own
 * AudioSource and plays them by group and index. Effects load at half volume; the title and
 * background tracks loop at full volume and only one of them plays at a time. The music and effect
 * on/off flags are read from ObscuredPrefs in Awake and checked on every play; callers change the
 * fields and persist them with the Save methods.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class SoundEffect : Singleton<SoundEffect>
{
    private const string keyBgSound = "bgSound";
    private const string keyEffectSound = "effectSound";

	public bool bEffectSound = true;
	public bool bBgSound = true;

	/// <summary>
	/// Key of the last started loop track; "NONE" matches no clip, so Stop and RePlay do nothing
	/// until music first plays.
	/// </summary>
	private string currentLoopSound = "NONE";

	private Dictionary<string, AudioSource> audioList = new Dictionary<string, AudioSource> ();

	/// <summary>
	/// Clip names double as dictionary keys, so a name may appear in only one group, or AudioSource
	/// registration throws on the duplicate key.
	/// </summary>
	public static string[] Explosion = { "explosion", "explosion_big", "magic-sfx", "Item", "Other eyes2" };
	public static string[] Drop = { "bubble2", "Stripes_bonus" };
	public static string[] Combo = { "3Combo", "4Combo", "Other eyes1", "Other eyes3" };
	public static string[] Special = { "Yeah", "Laugh", "HappyTime", "Meeting", "feelerrelease" };
	public static string[] Button = { "bubble1" };

	public static string[] Title = { "bgm_stageselect" };
	public static string[] BackGround = { "bgm_game" };

	void Awake ()
	{
		gameObject.AddComponent(typeof(AudioListener));
		audioList.Clear ();
		AddAudioSouce (Explosion, 0.5f);
		AddAudioSouce (Drop, 0.5f);
		AddAudioSouce (Combo, 0.5f);
		AddAudioSouce (Special, 0.5f);
		AddAudioSouce (Button, 0.5f);

		AddAudioSouce (Title, 1, true);
		AddAudioSouce (BackGround, 1, true);

		bBgSound = GetBgSound();
        bEffectSound = GetEffectSound();
	}

	private void AddAudioSouce (string[] soundNames, float volume, bool loop = false)
	{
		for (int i = 0; i < soundNames.Length; i++)
		{
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.clip = Resources.Load ("Sounds/" + soundNames [i]) as AudioClip;
			audioSource.volume = volume;
			audioSource.loop = loop;
			audioList.Add (soundNames [i], audioSource);
		}
	}

	public void PlaySound(string[] soundNames, int index)
	{
		string key = soundNames [index];
		if (audioList.ContainsKey (key)) {
			// Loop tracks obey bBgSound and stop the current track before becoming the new current
			// one; one-shot effects obey bEffectSound and play over the music.
			if (audioList [key].loop) {
				if (!bBgSound) {
					return;
				}
				Stop ();
				currentLoopSound = key;
			} else {

				if (!bEffectSound) {
					return;
				}
			}
			audioList [key].Play ();
		}
	}

	public void PlaySoundRandom (string[] soundNames)
	{
		// Random.Range with int bounds excludes the upper bound, so any index from 0 to Length - 1
		// can be picked.
		int index = Random.Range (0, soundNames.Length);
		PlaySound (soundNames, index);
	}

	public void Stop ()
	{
		if (audioList.ContainsKey (currentLoopSound)) {
			audioList [currentLoopSound].Stop ();
		}
	}

	public void RePlay()
	{
		if (audioList.ContainsKey (currentLoopSound)) {
			audioList [currentLoopSound].Play ();
		}
	}

	public void SaveBgSound (bool bBgSound)
	{
		ObscuredPrefs.SetBool (keyBgSound, bBgSound);
	}

	public void SaveEffectSound (bool bEffectSound)
	{
		ObscuredPrefs.SetBool (keyEffectSound, bEffectSound);
	}

	/// <summary>
	/// Both getters default to true, so sound stays on until the player turns it off.
	/// </summary>
	public bool GetBgSound ()
	{
		return ObscuredPrefs.GetBool (keyBgSound, true);
	}

	public bool GetEffectSound ()
	{
		return ObscuredPrefs.GetBool (keyEffectSound, true);
	}

}
