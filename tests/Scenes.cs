using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>Hears what Level sends.</summary>
public class Receiver : MonoBehaviour {
	public Level level;
	public ArrayList list;
	void LevelLoaded (Level loaded) { level = loaded; }
	void GroupsReceived (ArrayList groups) { list = groups; }
	void LevelsReceived (ArrayList levels) { list = levels; }
	void LevelWeightsReceived (ArrayList weights) { list = weights; }
}

/// <summary>
/// The engine assets the scripts look up, built plainly by the names, tags and layers they use:
/// the car prefabs and the "Game" scene.
/// </summary>
public static class Scenes {
	public static GameObject Child (Transform parent, string name, params Type[] components) {
		GameObject go = new GameObject(name, components);
		go.transform.parent = parent;
		return go;
	}

	static GameObject Control (Transform parent, string name, string tag, Vector3 position, params Type[] components) {
		GameObject go = Child(parent, name, components.Concat(new[] { typeof(BoxCollider) }).ToArray());
		go.tag = tag;
		go.layer = 14;
		go.transform.localPosition = position;
		return go;
	}

	public static Level Load (string data, int group, int level) {
		Receiver receiver = new GameObject("Loader", typeof(Receiver)).GetComponent<Receiver>();
		Level.LoadLevel(receiver, data, 1, group, level);
		UnityEngine.Object.Destroy(receiver.gameObject);
		return receiver.level;
	}

	/// <summary>A car prefab with the parts CarScript, Basket and Profile use, registered as CARS/Car1 to Car16.</summary>
	public static void Cars () {
		for (int id = 1; id <= 16; id++) {
			GameObject car = new GameObject("Car", typeof(Rigidbody), typeof(AudioSource), typeof(Inventory));
			Transform t = car.transform;
			Child(t, "Model", typeof(Renderer));
			Child(t, "Shadow", typeof(Renderer), typeof(DropShadow));
			GameObject basket = Child(t, "Basket", typeof(SphereCollider), typeof(Basket));
			basket.collider.isTrigger = true;
			basket.transform.localPosition = new Vector3(0, 1.5f, 0);
			GameObject hoop = Child(basket.transform, "Hoop", typeof(Renderer));
			Child(hoop.transform, "Ball").SetActive(false);
			Child(t, "Direction").SetActive(false);
			Child(t, "MissileHole").transform.localPosition = new Vector3(0, 1, 1);
			Child(Child(t, "Colliders").transform, "Body", typeof(BoxCollider)).layer = 11;
			Child(t, "Name", typeof(TextMesh));
			CarScript script = car.AddComponent<CarScript>();
			WheelCollider[] wheels = new WheelCollider[4];
			for (int i = 0; i < 4; i++) {
				GameObject wheel = Child(t, "Wheel" + i, typeof(WheelCollider));
				wheel.transform.localPosition = new Vector3(i % 2 == 0 ? -1 : 1, 0.5f, i < 2 ? 1.5f : -1.5f);
				Child(wheel.transform, "Hub");
				wheels[i] = wheel.GetComponent<WheelCollider>();
			}
			script.FrontLeftWheel = wheels[0];
			script.FrontRightWheel = wheels[1];
			script.RearLeftWheel = wheels[2];
			script.RearRightWheel = wheels[3];
			script.motorSound = car.audio;
			script.brakeSound = Child(t, "Brake", typeof(AudioSource)).audio;
			script.skidMark = Engine.Prefab(new GameObject("Skid"));
			script.basketEffect = Engine.Prefab(new GameObject("BasketEffect"));
			Engine.Prefab(car, "CARS/Car" + id);
		}
	}
}
