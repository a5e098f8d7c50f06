/*
 * Reads level data from XML, downloaded with WWW when the name starts with "http" and otherwise
 * loaded from Resources. Each public entry point starts a coroutine on the given receiver and
 * reports back to it through SendMessage under a fixed success or failure name. The root element's
 * children are groups, and their children are levels. LoadLevel takes one-based group and level
 * numbers, while GetLevelWeights and GetLevels index groups from zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System;

/// <summary>
/// Filled from a competitor element; name stays null when that attribute is absent.
/// </summary>
public class CompetitorInfo {
	public int index;
	public int group;
	public int maxSpeed;
	public string name;
}

/// <summary>
/// Parsed from one "TYPE:number" entry; target stays 0 when there is no colon part.
/// </summary>
public class TargetInfo {
	public enum GameTargets {DIFF, COMPDIFF, TIME, SCORE, HIT, TEAM, DROP, IGNORE, MAX}
	public GameTargets type;
	public int target;
}

/// <summary>
/// Built only by LoadLevelData. sceneName comes from the last DAY, DAWN or NIGHT weather entry and
/// stays null if there is none.
/// </summary>
public class Level {
	public string levelDataName;
	public int levelNo;
	public int groupNo;
	public int packNo;
	
	public int duration;
	public int ballCount;
	public enum GameModes {PRACTICE, ARCADE, STORY};
	public GameModes gameMode;
	
	public CompetitorInfo[] competitors;
	public Vector3[] skittles;
	public Vector3[] pedestrians;
	public enum WeatherConditions {DAY, DAWN, NIGHT, RAINY, SNOWY, FOGGY, WINDY};
	public WeatherConditions[] weather;
	
	public int mines;
	public int missiles;
	public int groupId;
	public string levelName;
	public string levelInfo;
	public string description;
	public float shootDelay;
	public TargetInfo[] targets;
	public int nextLevel;
	public int nextGroup;
	public bool packCompleted;
	public int golds;
	public string sceneName;
	public bool foggy;
	public bool snowy;
	public bool rainy;
	public bool windy;
	
	public static void GetLevelWeights(MonoBehaviour receiver,string name,int pack,int group){
		receiver.StartCoroutine(LoadLevelWeights(receiver,name,pack,group));
	}
	
	private static IEnumerator LoadLevelWeights(MonoBehaviour receiver,string name,int pack,int group) {
		string xmlData=null;
		if (name.StartsWith("http")) {
			WWW www=new WWW(name);
			yield return www;
			// On a download error xmlData stays null, so the failure message is sent instead.
			if (www.error==null) {
				xmlData=www.text;
			}
			www.Dispose();
		} else {
			xmlData=Resources.Load(name).ToString();
		}
		if (xmlData!=null) {
			XmlDocument docX=new XmlDocument();
			docX.LoadXml(xmlData);
			// Here group is a zero-based index into the root's children.
			XmlNodeList list=docX.DocumentElement.ChildNodes[group].ChildNodes;
			ArrayList weightedLevels=new ArrayList(); 
			int cnt=0;
			// Each level index is added once per unit of weight, 1 by default. Weights 1 and 3
			// give [0,1,1,1], so a uniform pick from the list favours level 1 three to one. A
			// weight of 0 or less adds nothing.
			while(cnt<list.Count) {
				int wc=1;
				if (list[cnt].Attributes["weight"]!=null) {
					wc=int.Parse(list[cnt].Attributes["weight"].Value);
				}
				
				int scnt=0;
				while (scnt<wc) {
					weightedLevels.Add(cnt);
					scnt++;
				}
				cnt++;
			}
			
			// The list holds boxed ints that are zero-based level indices within the group.
			receiver.SendMessage("LevelWeightsReceived",weightedLevels,SendMessageOptions.DontRequireReceiver);
			
		} else {
			receiver.SendMessage("LevelWeightsReceiveFailed",null,SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public static void LoadLevel(MonoBehaviour receiver,string name,int pack,int group,int level) {
		receiver.StartCoroutine(LoadLevelData(receiver,name,pack,group,level));
	}
	
	/// <summary>
	/// Both group and level are one-based here, hence the -1 when indexing the nodes.
	/// </summary>
	private static IEnumerator LoadLevelData(MonoBehaviour receiver,string name,int pack,int group,int level) {
		string xmlData=null;
		if (name.StartsWith("http")) {
			WWW www=new WWW(name);
			yield return www;
			if (www.error==null) {
				xmlData=www.text;
			}
			www.Dispose();
		} else {
			xmlData=Resources.Load(name).ToString();
		}
		if (xmlData!=null) {
			XmlDocument docX=new XmlDocument();
			docX.LoadXml(xmlData);
			
			Level newLevel=new Level();
			newLevel.levelDataName=name;
			// The root "mode" attribute must match a GameModes name exactly.
			newLevel.gameMode=(Level.GameModes)Enum.Parse(typeof(Level.GameModes),docX.DocumentElement.Attributes["mode"].Value);
			newLevel.packNo=pack;
			newLevel.groupNo=group;
			newLevel.levelNo=level;
			XmlNode levelNode=docX.DocumentElement.ChildNodes[group-1].ChildNodes[level-1];
			
			// The next level wraps across groups: in a group of 5 levels, level 5 leads to level 1
			// of group+1. Past the last group it wraps to group 1 and marks the pack as completed.
			newLevel.nextLevel=level+1;
			newLevel.nextGroup=group;
			if (newLevel.nextLevel>docX.DocumentElement.ChildNodes[group-1].ChildNodes.Count) {
				newLevel.nextLevel=1;
				newLevel.nextGroup=group+1;
				if (newLevel.nextGroup>docX.DocumentElement.ChildNodes.Count) {
					//start from first again
					newLevel.nextGroup=1;
					newLevel.packCompleted=true;
				}
			}
			
			// groupId comes from the group element's id attribute and may differ from its
			// position, groupNo.
			newLevel.groupId=int.Parse(levelNode.ParentNode.Attributes["id"].InnerText);
			// Floats are parsed with the invariant culture, so "0.5" reads the same under any
			// device locale.
			newLevel.shootDelay=float.Parse(levelNode.SelectSingleNode("shootdelay").InnerText,CultureInfo.InvariantCulture);
			newLevel.golds=int.Parse(levelNode.Attributes["golds"].Value);
			newLevel.levelName=levelNode.Attributes["name"].Value;
			newLevel.levelInfo=levelNode.Attributes["info"].Value;
			newLevel.description=levelNode.Attributes["description"].Value;
			newLevel.duration=int.Parse(levelNode.SelectSingleNode("duration").InnerText);
			newLevel.ballCount=int.Parse(levelNode.SelectSingleNode("balls").InnerText);
			
			// Mines and missiles are optional and stay 0 when absent.
			if (levelNode.SelectSingleNode("mines")!=null) {
				newLevel.mines=int.Parse(levelNode.SelectSingleNode("mines").InnerText);
			}
			if (levelNode.SelectSingleNode("missiles")!=null) {
				newLevel.missiles=int.Parse(levelNode.SelectSingleNode("missiles").InnerText);
			}
			// A target element is required. "SCORE:500,TIME:60" yields two entries, while empty
			// text still gives a one-element array whose entry stays null.
			string[] targetList=levelNode.SelectSingleNode("target").InnerText.Split(',');
			newLevel.targets=new TargetInfo[targetList.Length];
			if (levelNode.SelectSingleNode("target").InnerText!=string.Empty) {
				int cnt=0;
				while(cnt<targetList.Length) {
					string[] trgt=targetList[cnt].Split(':');
					TargetInfo ti=new TargetInfo();
					if (trgt.Length>0) {
						ti.type=(TargetInfo.GameTargets)Enum.Parse(typeof(TargetInfo.GameTargets),trgt[0]);
					}
					if (trgt.Length>1) {
						ti.target=int.Parse(trgt[1]);
					}
					newLevel.targets[cnt]=ti;
					cnt++;
				}
			}
			
			// When several weather elements exist, one is chosen at random; the int Range excludes
			// its upper bound, so every element can be chosen.
			if (levelNode.SelectSingleNode("weather")!=null) {
				XmlNodeList weathers=levelNode.SelectNodes("weather");
				XmlNode weatherNode=weathers[UnityEngine.Random.Range(0,weathers.Count)];
				
				// Empty text leaves one entry at the default DAY value without setting sceneName.
				string[] weatherList=weatherNode.InnerText.Split(',');
				newLevel.weather=new WeatherConditions[weatherList.Length];
				if (weatherNode.InnerText!=string.Empty) {
					int cnt=0;
					while(cnt<weatherList.Length) {
						string weat=weatherList[cnt];
						newLevel.weather[cnt]=(WeatherConditions)Enum.Parse(typeof(WeatherConditions),weat);
						// Time-of-day entries set the scene, and a later one overrides an earlier
						// one; the rest only raise flags. "NIGHT,RAINY" gives the scene "Night"
						// with rainy set.
						switch(newLevel.weather[cnt]) {
							case WeatherConditions.NIGHT:
								newLevel.sceneName="Night";
							break;
							case WeatherConditions.DAWN:
								newLevel.sceneName="Dawn";
							break;
							case WeatherConditions.DAY:
								newLevel.sceneName="Day";
							break;
							case WeatherConditions.FOGGY:
								newLevel.foggy=true;
							break;
							case WeatherConditions.RAINY:
								newLevel.rainy=true;
							break;
							case WeatherConditions.SNOWY:
								newLevel.snowy=true;
							break;
							case WeatherConditions.WINDY:
								newLevel.windy=true;
							break;
						}
						cnt++;
					}
				}
			}
			
			// Each child holds "x,y,z", and z is shifted by -7.6: "1,0,10" becomes (1,0,2.4).
			XmlNode skittlesNode=levelNode.SelectSingleNode("skittles");
			if ( skittlesNode!=null ){
				newLevel.skittles=new Vector3[skittlesNode.ChildNodes.Count];
				
				int cnt=0;
				while(cnt<skittlesNode.ChildNodes.Count) {
					string [] val=skittlesNode.ChildNodes[cnt].InnerText.Split(',');
					newLevel.skittles[cnt]=new Vector3(float.Parse(val[0],CultureInfo.InvariantCulture),float.Parse(val[1],CultureInfo.InvariantCulture),float.Parse(val[2],CultureInfo.InvariantCulture)-7.6f);
					cnt++;
				}
			}
			
			XmlNode pedesNode=levelNode.SelectSingleNode("pedestrians");
			if ( pedesNode!=null){
				newLevel.pedestrians=new Vector3[pedesNode.ChildNodes.Count];
				
				int cnt=0;
				while(cnt<pedesNode.ChildNodes.Count) {
					string [] val=pedesNode.ChildNodes[cnt].InnerText.Split(',');
					newLevel.pedestrians[cnt]=new Vector3(float.Parse(val[0],CultureInfo.InvariantCulture),float.Parse(val[1],CultureInfo.InvariantCulture),float.Parse(val[2],CultureInfo.InvariantCulture)-7.6f);
					cnt++;
				}
			}
			
			// The index, group and maxspeed attributes are required on every competitor element.
			XmlNode competitorsNode=levelNode.SelectSingleNode("competitors");
			if (competitorsNode!=null) {
				newLevel.competitors=new CompetitorInfo[competitorsNode.ChildNodes.Count];
				
				int cnt=0;
				while(cnt<competitorsNode.ChildNodes.Count) {
					CompetitorInfo info=new CompetitorInfo();
					info.index=int.Parse(competitorsNode.ChildNodes[cnt].Attributes["index"].Value);
					info.group=int.Parse(competitorsNode.ChildNodes[cnt].Attributes["group"].Value);
					info.maxSpeed=int.Parse(competitorsNode.ChildNodes[cnt].Attributes["maxspeed"].Value);
					if (competitorsNode.ChildNodes[cnt].Attributes["name"]!=null) {
						info.name=competitorsNode.ChildNodes[cnt].Attributes["name"].Value;
					}
					newLevel.competitors[cnt]=info;
					cnt++;
				}
			}
			
			// The finished Level is the message argument for the receiver's LevelLoaded.
			receiver.SendMessage("LevelLoaded",newLevel,SendMessageOptions.DontRequireReceiver);
			
		} else {
			receiver.SendMessage("LevelLoadFailed",SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public static void GetGroups(MonoBehaviour receiver, string name,int pack) {
		receiver.StartCoroutine(GetAllGroups(receiver,name,pack));
	}
	
	/// <summary>
	/// Returns group name attributes in document order, so list position i matches zero-based group
	/// i.
	/// </summary>
	private static IEnumerator GetAllGroups(MonoBehaviour receiver, string name,int pack) {
		string xmlData=null;
		if (name.StartsWith("http")) {
			WWW www=new WWW(name);
			yield return www;
			if (www.error==null) {
				xmlData=www.text;
			}
			www.Dispose();
		} else {
			xmlData=Resources.Load(name).ToString();
		}
		
		if (xmlData!=null) {
			XmlDocument docX=new XmlDocument();
			docX.LoadXml(xmlData);
			
			ArrayList groups=new ArrayList();
			
			XmlNodeList list=docX.DocumentElement.ChildNodes;
			int cnt=0;
			while(cnt<list.Count) {
				groups.Add(list[cnt].Attributes["name"].Value);
				cnt++;
			}
			
			receiver.SendMessage("GroupsReceived",groups,SendMessageOptions.DontRequireReceiver);
			
		} else {
			receiver.SendMessage("GroupsReceiveFailed",SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public static void GetLevels(MonoBehaviour receiver, string name,int pack,int group) {
		receiver.StartCoroutine(GetAllLevels(receiver,name,pack,group));
	}
	
	/// <summary>
	/// Each level becomes a dictionary with "name" taken from the info attribute and "skippable"
	/// taken from the canskip text, or "0" when that is absent.
	/// </summary>
	private static IEnumerator GetAllLevels(MonoBehaviour receiver, string name,int pack,int group) {
		string xmlData=null;
		if (name.StartsWith("http")) {
			WWW www=new WWW(name);
			yield return www;
			if (www.error==null) {
				xmlData=www.text;
			}
			www.Dispose();
		} else {
			xmlData=Resources.Load(name).ToString();
		}
		
		if (xmlData!=null) {
			XmlDocument docX=new XmlDocument();
			docX.LoadXml(xmlData);
			
			ArrayList allLevs=new ArrayList();
			
			XmlNodeList list=docX.DocumentElement.ChildNodes[group].ChildNodes;
			int cnt=0;
			while(cnt<list.Count) {
				Dictionary<string,string> data=new Dictionary<string,string>();
				data["name"]=list[cnt].Attributes["info"].Value;
				if (list[cnt].SelectSingleNode("canskip")!=null) {
					data["skippable"]=list[cnt].SelectSingleNode("canskip").InnerText;
				} else {
					data["skippable"]="0";
				}
				allLevs.Add(data);
				cnt++;
			}

			receiver.SendMessage("LevelsReceived",allLevs,SendMessageOptions.DontRequireReceiver);

		} else {
			receiver.SendMessage("LevelsReceiveFailed",SendMessageOptions.DontRequireReceiver);
		}
	}
	
}
