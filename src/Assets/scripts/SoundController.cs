/*
 * Plays the game's music and sound effects and keeps a sound on/off setting saved between
 * sessions. Start adds three AudioSources to this object (two looping background tracks and a
 * one-shot howl) and then reads the saved setting. Every play method checks soundEnabled first, so
 * muting only needs that flag cleared. The on/off buttons call onButtonClick, which flips the flag
 * and calls showAndSave to start or stop the music, swap the icons and write the setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundController : MonoBehaviour {

	public AudioClip mainBg;
	public AudioClip runningBg;

	public AudioClip jump;
	public AudioClip jumpGirl;
	public AudioClip jumpEnd;
	public AudioClip fall;
	public AudioClip fallGirl;
	public AudioClip hit;
	public AudioClip hitGirl;
	public AudioClip eatCoin;
	public AudioClip turn;
	public AudioClip howel;
	public AudioClip stumble;
	public AudioClip stumbleGirl;
	public AudioClip success;
	public AudioClip fail;
	public AudioClip button;
	public AudioClip storeOpen;

	AudioSource mainBgSource;
	AudioSource runningBgSource;
	AudioSource howelSource;

	public GameObject soundOn;
	public GameObject soundOff;
	public bool soundEnabled;

	// Use this for initialization
	void Start () {

		mainBgSource = gameObject.AddComponent<AudioSource>();
		mainBgSource.clip = mainBg;
		mainBgSource.volume = 0.4f;
		mainBgSource.loop = true;

		runningBgSource = gameObject.AddComponent<AudioSource>();
		runningBgSource.clip = runningBg;
		runningBgSource.volume = 0.4f;
		runningBgSource.loop = true;

		howelSource = gameObject.AddComponent<AudioSource>();
		howelSource.clip = howel;
		howelSource.volume = 0.8f;
		howelSource.loop = false;


		// The setting is stored as a string. A missing key defaults to Constants.True, so sound
		// starts on the first time, and any other stored value reads as off.
		soundEnabled = PlayerPrefs.GetString(Constants.Key_soundEnabled, Constants.True) == Constants.True;

		// showAndSave uses soundOn and soundOff, so it runs here only when the icons are assigned;
		// otherwise music waits for playMainBg or playRunningBg.
		if (soundOn != null) {

			showAndSave();
		}
	}

	public void playMainBg(){

		if (soundEnabled) {

			mainBgSource.Play();
		}
	}

	public void playRunningBg(){

		if (soundEnabled) {

			runningBgSource.Play();
		}
	}
	public void stopRunningBg(){

		if (runningBgSource.isPlaying) {

			runningBgSource.Stop();
		}
	}

	public void howl(){

		// The isPlaying check keeps repeated calls from restarting the howl before it ends.
		if (soundEnabled && !howelSource.isPlaying) {

			howelSource.Play();
		}
	}
	public void play(AudioClip clip){
		
		if (soundEnabled) {

			if (clip != null) {  

				// The clip is played at the main camera's position, so there must be a camera
				// tagged MainCamera.
				AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
			}
		}
	}

	public void play(AudioClip clip, Vector3 pos){
		if (soundEnabled) {

			if (clip != null) {                                     

				AudioSource.PlayClipAtPoint(clip,pos );
			}
		}
	}

	public void playFall(Vector3 pos, int runnerIndex){

		if (soundEnabled) {

			// An even runner index gets the default clip and an odd one gets the Girl variant; for
			// example, index 3 gives 3 % 2 = 1, so fallGirl plays.
			if (runnerIndex%2 == 0) {                                     

				AudioSource.PlayClipAtPoint(fall, pos );
			}
			else {
				
				AudioSource.PlayClipAtPoint(fallGirl, pos );
			}
		}
	}

	public void playHit(Vector3 pos, int runnerIndex){

		if (soundEnabled) {

			if (runnerIndex%2 == 0) {                                     

				AudioSource.PlayClipAtPoint(hit, pos );
			}
			else {
				
				AudioSource.PlayClipAtPoint(hitGirl, pos );
			}
		}
	}

	public void playJump(Vector3 pos, int runnerIndex){

		if (soundEnabled) {

			if (runnerIndex%2 == 0) {                                     

				AudioSource.PlayClipAtPoint(jump, pos );
			}
			else {
				
				AudioSource.PlayClipAtPoint(jumpGirl, pos );
			}
		}
	}
	public void playStumble(Vector3 pos, int runnerIndex){

		if (soundEnabled) {

			if (runnerIndex%2 == 0) {                                     

				AudioSource.PlayClipAtPoint(stumble, pos );
			}
			else {
				
				AudioSource.PlayClipAtPoint(stumbleGirl, pos );
			}
		}
	}

	// Update is called once per frame
	void Update () {
		
	}

	public void onButtonClick(string name){
		
		switch (name) {

		// The name is the icon currently shown, so pressing "Sound-on" turns sound off.
		case "Sound-on":

			soundEnabled = false;
			showAndSave ();

			break;

		case "Sound-off":

			soundEnabled = true;
			showAndSave ();

			break;

		}
	}

	void showAndSave(){

		if (soundEnabled) {

			if (!mainBgSource.isPlaying) {
				mainBgSource.Play ();
			}

			// In scenes that have the icons, enabling sound resumes only the main track; the
			// running track is left to playRunningBg.
			if (!runningBgSource.isPlaying && soundOn == null) {

				runningBgSource.Play ();
			}


			soundOn.SetActive (true);
			soundOff.SetActive (false);
		} else {

			if (mainBgSource.isPlaying) {
				mainBgSource.Stop ();
			}

			if (runningBgSource.isPlaying) {

				runningBgSource.Stop ();
			}

			soundOn.SetActive (false);
			soundOff.SetActive (true);
		}
			
		// This writes the same True/False strings that Start reads back.
		PlayerPrefs.SetString(Constants.Key_soundEnabled, soundEnabled ? Constants.True : Constants.False );
		PlayerPrefs.Save ();
	}
}
