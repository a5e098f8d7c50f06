/*
 * Runs the story level-selection screen. Awake lays out the screen for the aspect ratio, restores
 * the highest unlocked group from PlayerPrefs and requests the group names. The Level callbacks
 * then fill in the pack and its level buttons. groupNo is zero-based, while PlayerPrefs keys and
 * unlocking use groupNo+1. The last group in the list is shown as a download entry instead of a
 * playable pack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Levels : MonoBehaviour {
	private int packNo=1;
	private int groupNo=0;
	private ArrayList allGroups;
	public AudioSource wooshSound;
	public AudioSource rejectSound;
	private bool selected;
	
	public GameObject nextButton;
	
	private ArrayList allLevels;
	private int maxAvailableGroups;
	private int maxLevelReached;
	
	/// <summary>
	/// MaxGroupReached defaults to 1, so a new player starts on group 0.
	/// </summary>
	void Awake () {
		ArrangeScreen();
		maxAvailableGroups=PlayerPrefs.GetInt("MaxGroupReached",1);
		groupNo=maxAvailableGroups-1;
		Level.GetGroups(this,"Data/Story",packNo);
	}
	void ArrangeScreen(){
		// ratio is 0 at a 9:16 screen. At 3:4 it is 0.1875, so Home moves about 0.94 units left
		// and the background grows by about 1.78.
		float ratio=((float)Screen.width/Screen.height)-((float)9/16);
		
		Transform s=GameObject.Find("Scene").transform;
		
		s.FindChild("Home").Translate(Vector3.left*ratio*5,Space.World);
		nextButton.transform.Translate(Vector3.right*ratio*5,Space.World);
		
		GameObject.Find("BackOwn").transform.localScale=new Vector3(5.7f+ratio*9.5f,5.7f+ratio*9.5f,1);
	}
	private void Clicked(string id) {
		switch(id) {
			case "home":
				Application.LoadLevel("Menu");
			break;
			case "next":
				GameObject.Find("Pack").GetComponent<Animator>().SetTrigger("out");
				if (Statics.soundfx) {
					wooshSound.Play();
				}
			break;
			case "pack":
				// The last group is the download entry, so it opens an external store search
				// instead of loading levels.
				if (groupNo+1==allGroups.Count) {
					Application.OpenURL("market://search?q=pub:Mivalix");
				} else {
					// Groups unlock in order: the one-based number must not exceed the highest
					// group reached.
					if (groupNo+1<=maxAvailableGroups) {
						nextButton.SetActive(false);
						selected=true;
						Clicked("next");
						
						// GetLevels expects a zero-based group, whereas LoadNewLevel passes
						// groupNo+1 because LoadLevel is one-based.
						Level.GetLevels(this,"Data/Story",packNo,groupNo);
						GameObject.Find("Levels").transform.FindChild("Container").GetComponent<Animator>().SetTrigger("in");
					} else if (Statics.soundfx) {
						rejectSound.Play();
					}
				}
			break;
			case "error":
				if (Statics.soundfx) {
					rejectSound.Play();
				}
			break;
			default:
				if (id.StartsWith("level")) {
					// "level3" yields 3.
					int levelNo=int.Parse(id.Substring(5));
					
					LoadNewLevel(groupNo+1,levelNo);
				}
			break;
		}
	}
	
	void Update(){
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escape closes the level list and returns to the pack, or goes home if no pack is
			// open.
			if (selected) {
				selected=false;
				GameObject.Find("Pack").GetComponent<Animator>().SetTrigger("in");
				GameObject.Find("Levels").transform.FindChild("Container").GetComponent<Animator>().SetTrigger("out");
				nextButton.SetActive(true);
				if (Statics.soundfx) {
					wooshSound.Play();
				}
			} else {
				Clicked("home");
			}
		}
	}
	
	/// <summary>
	/// Advances cyclically to the next group, so with 4 groups index 3 returns to 0. The texture
	/// offset x is 0 for unlocked packs and 0.5 for locked ones, and nothing happens while a pack
	/// is selected.
	/// </summary>
	private void PackOut() {
		if (!selected) {
			GameObject.Find("Pack").GetComponent<Animator>().SetTrigger("in");
			groupNo=(groupNo+1)%allGroups.Count;
			GameObject.Find("Scene").transform.FindChild("Pack").FindChild("Name").GetComponent<TextMesh>().text=(string)allGroups[groupNo];
			Renderer pack=GameObject.Find("Scene").transform.FindChild("Pack").renderer;
			if (groupNo+1==allGroups.Count) {
				pack.enabled=false;
				pack.transform.FindChild("Download").gameObject.SetActive(true);
			} else {
				pack.enabled=true;
				pack.transform.FindChild("Download").gameObject.SetActive(false);
				if (groupNo+1<=maxAvailableGroups) {
					pack.material.mainTextureOffset=new Vector2(0,0.3f);
				} else {
					pack.material.mainTextureOffset=new Vector2(0.5f,0.3f);
				}
			}
		}
	}
	
	private void LoadNewLevel(int group,int levelNo) {
		Level.LoadLevel(this,"Data/Story",packNo,group,levelNo);
	}
	
	private void LevelLoaded(Level level) {
		// The level is stored before the scene change, then the Game scene is loaded on top of the
		// weather scene.
		Manager.currentLevel=level;

		Application.LoadLevel(level.sceneName);
		Application.LoadLevelAdditive("Game");
	}
	
	private void LevelLoadFailed() {
		
	}
	
	private void GroupsReceived(ArrayList groups) {
		allGroups=groups;
		
		GameObject.Find("Loading").SetActive(false);
		GameObject.Find("Scene").transform.FindChild("Pack").gameObject.SetActive(true);
		nextButton.SetActive(true);
		
		// groupNo restored from PlayerPrefs must be less than the number of groups received.
		GameObject.Find("Scene").transform.FindChild("Pack").FindChild("Name").GetComponent<TextMesh>().text=(string)allGroups[groupNo];
	}
	
	private void GroupsReceiveFailed() {
		
	}
	
	private void LevelsReceived(ArrayList levels) {
		maxLevelReached=PlayerPrefs.GetInt("MaxLevelReached"+(groupNo+1),1);
		allLevels=levels;
		
		// There are ten fixed slots, and unused ones are hidden. A slot is playable if it is
		// within the group's highest level reached or marked skippable; otherwise its click id is
		// "error".
		for(int a=1;a<=10;a++) {
			GameObject level=GameObject.Find("Scene").transform.FindChild("Levels").FindChild("Container").FindChild("Level"+a).gameObject;
			level.SetActive(a<=allLevels.Count);
			if (a<=allLevels.Count) {
				bool skip=((Dictionary<string,string>)allLevels[a-1])["skippable"]=="1";
				if (a<=maxLevelReached || skip) {
					level.renderer.material.mainTextureOffset=new Vector2(0,0);
					level.transform.FindChild("No").gameObject.SetActive(true);
					level.GetComponent<ClickSlide>().id="level"+a;
				} else {
					level.renderer.material.mainTextureOffset=new Vector2(0.3f,0);
					level.transform.FindChild("No").gameObject.SetActive(false);
					level.GetComponent<ClickSlide>().id="error";
				}
				float stars=PlayerPrefs.GetInt("Stars_"+packNo+"_"+(groupNo+1)+"_"+a,0);
				// The star strip offset is 0.6 + 0.1 per star, so 2 stars give 0.8.
				level.transform.FindChild("Stars").renderer.material.mainTextureOffset=new Vector2(0.6f+(stars*0.1f),0); 
			}
		}

		GameObject.Find("Scene").transform.FindChild("Levels").gameObject.SetActive(true);
		// Shorter lists sit lower: 6 levels give a y of -(10-6)/4 = -1.
		GameObject.Find("Scene").transform.FindChild("Levels").position=new Vector3(0,-(float)(10-allLevels.Count)/4,0);
	}
	
	private void LevelsReceiveFailed() {
		
	}
}
