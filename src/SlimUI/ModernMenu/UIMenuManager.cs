using UnityEngine;

namespace SlimUI.ModernMenu{
	/// <summary>
	/// The main menu's scene switch: MenuManager asks it to load the game scene, and it hands the
	/// load to the loading screen, which shows the bar and the key prompt and fades the switch.
	/// </summary>
	public class UIMenuManager : MonoBehaviour {
		public void LoadScene(string scene){
			LoadManager.instance.Load(scene);
		}
	}
}
