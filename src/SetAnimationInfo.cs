/*
 * Plays the named clip at the set speed and plays "PushPop" on triggerAnimation each time the clip
 * passes 0.4 s into a loop.
 */
using UnityEngine;

public class SetAnimationInfo : MonoBehaviour {
	public string anime;
	public Animation triggerAnimation;
	public float speed = 2;
	private AnimationState anim;
	private float fullAnimTime;
	private float lastAnimTime = -10;

	void Start(){
		anim = animation [anime];
		fullAnimTime = anim.clip.length;
		anim.speed = speed;
	}

	void Update(){
		// The cooldown of 30% of the clip length stops it retriggering on every frame past 0.4 s;
		// lastAnimTime starts at -10 so the first pass is not blocked.
		if(triggerAnimation && anim.time % fullAnimTime > 0.4f && Time.time > lastAnimTime+ fullAnimTime*0.3f){
			lastAnimTime = Time.time;
			triggerAnimation.Play ("PushPop", PlayMode.StopAll);
		}
	}
}
