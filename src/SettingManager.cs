/*
 * Runs the settings menu: opens and closes it through Animator triggers and toggles background
 * music, effect sounds and notifications. Each toggle flips the flag on the SoundEffect or
 * SimpleNotification singleton, shows the matching "disable" overlay while the feature is off, and
 * saves the new value. Start aligns the overlays with the flags already loaded, so those
 * singletons must be ready before it runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SettingManager : MonoBehaviour
{
	public static SettingManager Instance;

	private bool bOpen = false;

	public bool IsOpen { get { return bOpen; } }

	private Animator animator;
	public GameObject objAlpha;
	public GameObject objMenuBGDisable;
	public GameObject objMenuEffectDisable;
	public GameObject objMenuNotiDisable;

	void Awake ()
	{
		Instance = this;
		animator = GetComponent<Animator> ();
	}

	void Start ()
	{
		objMenuBGDisable.SetActive (!Singleton<SoundEffect>.Instance.bBgSound);
		objMenuEffectDisable.SetActive (!Singleton<SoundEffect>.Instance.bEffectSound);
		objMenuNotiDisable.SetActive (!Singleton<SimpleNotification>.Instance.IsNotification);
	}

	/// <summary>
	/// bOpen flips after the trigger, so it records the state the menu is animating into; objAlpha
	/// is active only while open.
	/// </summary>
	public void ToggleMenu ()
	{
		if (bOpen)
        {
			animator.SetTrigger ("Close");
			objAlpha.SetActive (false);
		} else {
			animator.SetTrigger ("Open");
			objAlpha.SetActive (true);
		}
		bOpen = !bOpen;
	}

	public void ToggleBGSound ()
	{
		Singleton<SoundEffect>.Instance.bBgSound = !Singleton<SoundEffect>.Instance.bBgSound;

		// Turning music on picks the track by scene: a random background track when
		// GamePlay.Instance exists, otherwise the title track at index 0.
		if (Singleton<SoundEffect>.Instance.bBgSound) {
			if (GamePlay.Instance != null)
				Singleton<SoundEffect>.Instance.PlaySoundRandom (SoundEffect.BackGround);
			else
				Singleton<SoundEffect>.Instance.PlaySound (SoundEffect.Title, 0);
		} else {
			Singleton<SoundEffect>.Instance.Stop ();
		}

		objMenuBGDisable.SetActive (!Singleton<SoundEffect>.Instance.bBgSound);

		Singleton<SoundEffect>.Instance.SaveBgSound (Singleton<SoundEffect>.Instance.bBgSound);
	}

	public void ToggleEffectSound ()
	{
		Singleton<SoundEffect>.Instance.bEffectSound = !Singleton<SoundEffect>.Instance.bEffectSound;

		objMenuEffectDisable.SetActive (!Singleton<SoundEffect>.Instance.bEffectSound);

		Singleton<SoundEffect>.Instance.SaveEffectSound (Singleton<SoundEffect>.Instance.bEffectSound);
	}

	public void ToggleNotification ()
	{
		Singleton<SimpleNotification>.Instance.IsNotification = !Singleton<SimpleNotification>.Instance.IsNotification;

		objMenuNotiDisable.SetActive (!Singleton<SimpleNotification>.Instance.IsNotification);

		Singleton<SimpleNotification>.Instance.SetNotificationBool (Singleton<SimpleNotification>.Instance.IsNotification);
	}
}
