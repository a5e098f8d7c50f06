using UnityEngine;
using System.Collections;

public class FPSDisplayer : MonoBehaviour
{
	public float updateInterval = 0.5f;
	
	public string fpsS=string.Empty;
	private string fps=string.Empty;
			private float accum = 0; // FPS accumulated over the interval
			private int frames = 0; // Frames drawn over the interval
			private float timeleft; // Left time for current interval
			private float framePerSecond;    
			
	public float frequency = 0.5F; 
    public int FramesPerSec {
        get;
        protected set;
    }
    
    // Use this for initialization
    void Start()
    {
        timeleft = updateInterval;  
		
        StartCoroutine(FPS());
    }
    
    void Update(){	
			timeleft -= Time.deltaTime;
			// Sums the speed for each frame, scaled by timeScale, so a paused game (timeScale 0,
			// no frame time) reads as 0 FPS.
			accum += Time.deltaTime > 0 ? Time.timeScale/ Time.deltaTime : 0;
			++frames;
				
			// Interval ended - update GUI text and start new interval
			if( timeleft <= 0.0 )
			{
				// display two fractional digits (f2 format)
				framePerSecond=accum/frames;
				fps = string.Format("{0:F2} FPS",framePerSecond);
				
				timeleft = updateInterval;
				accum = 0.0F;
				frames = 0;
			}
    }
	
	void OnGUI() {
		GUI.skin.label.fontSize=20;
		// The left label shows the timeScale-weighted average and the right one the real-time
		// count.
		GUI.Label(new Rect(0,140,200,50), fps);
		GUI.Label(new Rect(Screen.width-200,140,200,50), fpsS);
  }
    
    /// <summary>
    /// This is a second counter, frames divided by real elapsed time, so it ignores timeScale; e.g.
    /// 31 frames in 0.5 s round to 62 fps.
    /// </summary>
    private System.Collections.IEnumerator FPS() {
        for(;;){
            // Capture frame-per-second
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(frequency);
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;
            
            // Display it
            FramesPerSec = Mathf.RoundToInt (frameCount / timeSpan);
            fpsS=FramesPerSec.ToString()+ " fps";
        }
    }
}
