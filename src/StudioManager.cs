/*
 * Shows one PageInfo at a time, swaps in that page's UI prefab and music, updates the labels, and
 * steps through pages by button or arrow key with wrap-around. Touches that reach no NGUI widget
 * arrive here through UICamera.fallThrough. OnPress and OnDrag store them, and the next Update
 * sends them to all PlayMaker FSMs and to the current page. The pageInfos list may already be
 * filled by StudioColARManager in its Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using HutongGames.PlayMaker;

public class StudioManager : MonoBehaviour 
{
	static StudioManager instance = null;
	public static StudioManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType<StudioManager>();
			}
			return instance;
		}
	}

	public List<PageInfo> pageInfos{get;set;}
	public UILabel pageNameLabel;
	public UILabel pagePackNameLabel;
	public UILabel pageCountsLabel;
	int current;
	int currentTex = -1;
	public GameObject nextButtonGO;
	public GameObject prevButtonGO;
	public GameObject activateButtonGO;
	public GameObject resetButtonGO;
	public GameObject pauseButtonGO;

	string currentTouchEvent = string.Empty;

	AudioSource musicSource;
	public UILabel musicLabel;

	public GameObject rotationButtonGO;
	public GameObject sceneUIHolderGO;
	bool paused = false;

	float angle = 0;

	Camera mainCamera;

	void Awake()
	{
		foreach(Transform t in sceneUIHolderGO.transform)
		{
			Destroy(t.gameObject);
		}
	}

	void Start()
	{
		// Makes NGUI send presses and drags that hit no widget to this object, which is how
		// OnPress and OnDrag get called.
		UICamera.fallThrough = this.gameObject;

		musicSource = GetComponent<AudioSource>();
		// The music source ignores listener pause, so the music keeps playing when SetPaused sets
		// AudioListener.pause.
		musicSource.ignoreListenerPause = true;

		foreach(Transform t in sceneUIHolderGO.transform)
		{
			Destroy(t.gameObject);
		}

		if(pageInfos == null)
		{
			pageInfos = FindObjectsOfType<PageInfo>().ToList();
		}
		
		if(nextButtonGO != null)
		{
			UIEventListener.Get(nextButtonGO).onClick += NextPage;	
		}

		if(prevButtonGO != null)
		{
			UIEventListener.Get(prevButtonGO).onClick += PreviousPage;	
		}
		
		// These three buttons are used without null checks, so they must be assigned in the
		// Inspector.
		UIEventListener.Get(activateButtonGO).onClick += ActivatePage;	
		UIEventListener.Get(resetButtonGO).onClick += ResetPage;
		UIEventListener.Get(pauseButtonGO).onClick += TogglePause;
		if(pageInfos.Count > 0)
		{
			SetActivePage(0);
		}
		
	}

	void OnPress(bool isDown)
	{
		if(isDown)
		{
			currentTouchEvent = "touch";
		}
		else
		{
			currentTouchEvent = "release";
		}
	}

	void OnDrag(Vector2 delta)
	{
		currentTouchEvent = "drag";
	}

	void Update()
	{
		// Only the last touch event recorded since the previous frame is handled, and clearing it
		// afterwards means each one is sent once. DontRequireReceiver keeps BroadcastMessage
		// silent when the page has no handler.
		if(currentTouchEvent != string.Empty)
		{
			PlayMakerCustomUtils.BroadcastFSMEvent(currentTouchEvent, UICamera.lastEventPosition);

			switch(currentTouchEvent)
			{
			case "touch":
				pageInfos[current].BroadcastMessage("QuiverTouchEvent", UICamera.lastEventPosition, SendMessageOptions.DontRequireReceiver);
				break;
			case "release":
				pageInfos[current].BroadcastMessage("QuiverReleaseEvent", UICamera.lastEventPosition, SendMessageOptions.DontRequireReceiver);
				break;
			case "drag":
				pageInfos[current].BroadcastMessage("QuiverDragEvent", UICamera.lastEventPosition, SendMessageOptions.DontRequireReceiver);
				break;
			}

			currentTouchEvent = string.Empty;
		}
		
		if(Input.GetKeyDown(KeyCode.RightArrow))
		{
			NextPage(null);
		}
		
		if(Input.GetKeyDown(KeyCode.LeftArrow))
		{
			PreviousPage(null);
		}

		// T, U and Y set the time scale to 0.1, 1 and 10. Changing page later resets it to 1
		// through SetPaused(false).
		if(Input.GetKeyDown(KeyCode.T))
		{
			Time.timeScale = 0.1f;
		}

		if(Input.GetKeyDown(KeyCode.U))
		{
			Time.timeScale = 1.0f;
		}

		if(Input.GetKeyDown(KeyCode.Y))
		{
			Time.timeScale = 10.0f;
		}
	}	

	void NextPage(GameObject sender)
	{
		// Wraps around: with 5 pages, current 4 gives (4 + 1) % 5 = 0.
		SetActivePage((current + 1) % pageInfos.Count);
	}

	void PreviousPage(GameObject sender)
	{
		int next = current - 1;
		if(next < 0)
		{
			next = pageInfos.Count - 1;
		}
		SetActivePage(next);
	}

	public PageInfo GetCurrentPage()
	{
		return pageInfos[current];
	}

	void SetActivePage(int p)
	{
		// Destroy is deferred to the end of the frame, but the loop runs before AddChild, so only
		// the old UI children are removed.
		foreach(Transform t in sceneUIHolderGO.transform)
		{
			Destroy(t.gameObject);
		}

		current = p;

		for(int i = 0; i < pageInfos.Count; i++)
		{
			pageInfos[i].gameObject.SetActive(i == current);
		}

		if(pageInfos[current].uiPrefabGO != null)
		{
			NGUITools.AddChild(sceneUIHolderGO, pageInfos[current].uiPrefabGO);
		}

		// ColARPage specific	
		pageInfos[current].transform.position = Vector3.zero;

		pageNameLabel.text = pageInfos[current].pageCode;
		pagePackNameLabel.text = pageInfos[current].pagePackCode;

		musicSource.Stop();

		AudioClip ac = pageInfos[current].musicTrack;
		musicSource.clip = ac;
		if(ac != null)
		{
			musicLabel.text = ac.name;
			musicLabel.color = Color.white;
		}
		else
		{
			musicLabel.text = "No music";
			musicLabel.color = Color.red;
		}

		// current is zero-based, so the first page shows "Page 0 (5 total)".
		pageCountsLabel.text = "Page " + current + " (" + pageInfos.Count + " total)";

		SetPaused(false);

		// Every listener gets angle 0. FloatData is set before the PlayMaker broadcast so FSMs
		// reading event data see it, and the same value goes to the NGUI roots and to the page.
		float frameAngle = 0;
		
		Fsm.EventData.FloatData = frameAngle;
		
		PlayMakerFSM.BroadcastEvent("OnDeviceOrientationChange");
		
		UIRoot.Broadcast("OnDeviceOrientationChange", frameAngle);
		
		pageInfos[current].BroadcastMessage("OnDeviceOrientationChange", frameAngle, SendMessageOptions.DontRequireReceiver);
		
		if(GetComponent<StudioColARManager>() != null)
		{
			GetComponent<StudioColARManager>().SetTextureButtonsVisible();
		}
	}

	void ActivatePage(GameObject sender)
	{
		if(musicSource.clip)
		{
			musicSource.Play();
		}
		
		PlayMakerFSM.BroadcastEvent("begin");
	}

	void ResetPage(GameObject sender)
	{
		PlayMakerFSM.BroadcastEvent("reset");
		musicSource.Stop();
	}
		
	void SetPaused(bool p)
	{
		paused = p;
		Time.timeScale = paused ? 0 : 1;
		AudioListener.pause = paused;

		pauseButtonGO.GetComponentInChildren<UILabel>().text = paused ? "Play" : "Pause";
	}
	
	void TogglePause(GameObject sender)
	{	
		SetPaused(!paused);
	}
	
	void RotateUI(GameObject sender)
	{
		angle = (angle + 90.0f) % 360.0f;
		Fsm.EventData.FloatData = angle;
		
		PlayMakerFSM.BroadcastEvent("OnDeviceOrientationChange");
		
		rotationButtonGO.GetComponentInChildren<UILabel>().text = "Angle: " + angle;
	}

	public Camera MainCamera
	{
		get
		{
			if(mainCamera == null)
			{
				Transform t = transform.Find("Main Camera");
				if(t != null)
				{
					mainCamera = t.GetComponent<Camera>();
				}
				else
				{
					// There is no break, so the last non-UI camera in the returned array wins.
					// mainCamera stays null if every camera has a UICamera.
					Camera[] cameras = FindObjectsOfType<Camera>();
					foreach (Camera c in cameras)
					{
						// Look for the one that isn't the UICamera
						if(c.GetComponent<UICamera>() == null)
						{
							mainCamera = c;
						}
					}
				}
			}
			
			return mainCamera;
		}
	}
}
