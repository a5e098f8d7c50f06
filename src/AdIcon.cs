/*
 * Shows an icon advert for one of appNames on a child named Ad, and opens its link when that child
 * is tapped. Start picks a random starting index, and LoadAd starts a load at most once per eight
 * minutes across all instances. A load either refreshes the entry from the server, at most every
 * 30 minutes per app, or falls back to the icon file and link cached by an earlier refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;

public class AdIcon : MonoBehaviour
{
    /// <summary>
    /// This is shared by all instances, so only the first LoadAd in each eight-minute window starts
    /// a load.
    /// </summary>
    private static DateTime nextIconShown = DateTime.MinValue;
    public string[] appNames;
    private string urlGo;
    private int rotator;
    private void Start ()
    {
        // Integer Range excludes its max, so the start index is 0 to 8, and it is wrapped by
        // appNames.Length later.
        rotator = UnityEngine.Random.Range(0, 9);
        LoadAd();
    }

    public void LoadAd ()
    {
        if (DateTime.Now > nextIconShown) {
            nextIconShown = DateTime.Now.AddMinutes(8);
            StartCoroutine(LoadIconAd());
        }
    }
    private void Update ()
    {
		if (Input.GetMouseButtonUp(0)) {
			// user placed a touch
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast (ray, out hit)) {
				// Only hits on a direct child of this object count. The object is destroyed and
				// urlGo is opened, which may still be unset if no link was loaded.
				if (hit.transform.parent && hit.transform.parent.Equals(this.transform)) {
					Destroy (gameObject);
					Application.OpenURL (urlGo);
				} 
			}
		}
    }

    System.Collections.IEnumerator LoadIconAd ()
    {
        yield return new WaitForSeconds(1);
        string appName = appNames[rotator % appNames.Length];
        rotator++;
        // The stored value is a tick count. The default 0 gives the earliest DateTime, so an app
        // never refreshed before always passes the 30-minute check.
        DateTime lastShown = new DateTime(long.Parse(PlayerPrefs.GetString("IconAd_" + appName, "0")));
        DateTime currentTime = System.DateTime.Now;
        TimeSpan span = currentTime - lastShown;
        string fileName = Application.persistentDataPath + "/iconad_" + appName + ".dat";
        if (span.TotalMinutes >= 30) {
            
            // The stamp and cache removal happen before the request, so the next refresh of this
            // app waits 30 minutes whether or not this download succeeds.
            PlayerPrefs.SetString("IconAd_" + appName, currentTime.Ticks.ToString());
            PlayerPrefs.DeleteKey("IconAdText_" + appName);
            PlayerPrefs.DeleteKey("IconAdUrl_" + appName);
            if (File.Exists(fileName))
                File.Delete(fileName);
            WWW www = new WWW("http://ads.example/iconad.aspx?app=" + appName);
            yield return www;
            if (www.error == null) {
                string data = www.text;
                XmlDocument dox = new XmlDocument();
                dox.XmlResolver = null;
                bool isOk = false;
                // Unparsable XML leaves isOk false, and nothing is shown until a later load.
                try {
                    dox.LoadXml(data);
                    isOk = true;
                }
                catch {
                }
                if (isOk) {
                    string icon = dox.DocumentElement.Attributes["icon"].Value;
                    string name = dox.DocumentElement.Attributes["name"].Value;
                    PlayerPrefs.SetString("IconAdText_" + appName, name);

                    string url = dox.DocumentElement.Attributes["android_url"].Value;
					
                    urlGo = url;
                    PlayerPrefs.SetString("IconAdUrl_" + appName, url);

                    www.Dispose();
					www = new WWW(icon);
                    yield return www;
					if (www.error == null)
                    {
						try
                        {
                            // LoadImage replaces the 512 by 512 size with the image's own
                            // dimensions.
                            Texture2D tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
                            tex.wrapMode = TextureWrapMode.Clamp;
							byte[] bytes = www.bytes;
							tex.LoadImage(bytes);
                            tex.Apply();
                            transform.FindChild("Ad").renderer.material.mainTexture = tex;
                            transform.FindChild("Ad").gameObject.SetActive(true);
							// The bytes are written only after the texture loads, and the fallback
							// branch later reads them as the cached icon.
							File.WriteAllBytes(fileName, bytes);
						}
						catch {
						}
					}
				}
			}
            www.Dispose();
		}
        else if (File.Exists(fileName)) {
            try {
                byte[] data = File.ReadAllBytes(fileName);
                if (data != null) {
                    Texture2D tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.LoadImage(data);
                    tex.Apply();
                    transform.FindChild("Ad").renderer.material.mainTexture = tex;
                    // The link comes from PlayerPrefs, because urlGo is set only during a
                    // download.
                    urlGo = PlayerPrefs.GetString("IconAdUrl_" + appName, string.Empty);

                    transform.FindChild("Ad").gameObject.SetActive(true);
                }
            }
            catch {
            }
        }
    }
}
