/*
 * Captures one key press for a hotkey binding and hands it to the die editor or the saved-roll
 * editor, depending on listenMode. BeginListen starts listening and shows a click blocker. Update
 * polls every KeyCode each frame after a five-frame wait. EndListen reports the captured key, or
 * KeyCode.None, and stops listening.
 */
using UnityEngine;

public class RollHotkeys : MonoBehaviour
{
	private static RollHotkeys _instance;
	public static RollHotkeys instance {
		get {
			if(_instance == null){
				_instance = FindObjectOfType<RollHotkeys> ().GetComponent<RollHotkeys>();
			}

			return _instance;
		}
	}
	
	public GameObject touchClickBlocker;

	public static bool listenForBinding = false;
	private KeyCode listenKeyCode;
	public static int listenMode = 0;

	private int listenFrames = 0;

	public void BeginListen() {
		listenForBinding = true;
		listenFrames = 0;

		touchClickBlocker.SetActive(true);

		listenKeyCode = KeyCode.None;
	}

	public void EndListen() {
		touchClickBlocker.SetActive(false);

		// The key is reported only while still listening, so a repeated EndListen does nothing
		// more.
		if (listenForBinding) {
			if (listenMode == 0) {
				DieEdit.instance.EndHotkeyListen(listenKeyCode);
			} else {
				SavedRollEditor.instance.EndHotkeyListen(listenKeyCode);
			}
		}

		listenForBinding = false;
	}

	public void CancelListen() {
		if (!listenForBinding) {
			return;
		}

		// Cancel requests in the first five frames are ignored, the same wait Update applies.
		if (listenFrames < 5) {
			return;
		}
		
		EndListen();
	}

	private void Update() {
		if (!listenForBinding) {
			return;
		}

		listenFrames++;
		if (listenFrames < 5) {
			return; //wait a minimum of 5 frames to allow seeing keypresses already down
		}

		foreach(KeyCode vKey in System.Enum.GetValues(typeof(KeyCode))) {
			if (Input.GetKeyDown(vKey)){
				// Escape or a left click ends listening without binding, so KeyCode.None is
				// reported.
				if (vKey == KeyCode.Escape || vKey == KeyCode.Mouse0) {
					EndListen();
				} else {
					listenKeyCode = vKey;
					EndListen();
				}
				return;
			}
		}
	}
}
