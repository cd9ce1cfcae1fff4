/*
 * Turns every PageInfo in the scene into a Page and registers it with a ColAR page tracker,
 * creating a container tracker when none is found. It also wires optional buttons that step the
 * colouring texture of the current page or switch it to the correct texture. Awake fills
 * StudioManager.pageInfos, and StudioManager.Start keeps that list because it only searches when
 * the list is null. Texture actions always go through StudioManager.GetCurrentPage, so they act on
 * whichever page StudioManager last activated.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(StudioManager))]
public class StudioColARManager : ColARManager
{
	public GameObject correctTextureButtonGO;
	public GameObject nextTextureButtonGO;
	public GameObject prevTextureButtonGO;	

	StudioManager _studioManager;
	bool useCorrectTexture;

	public Camera ARCamera
	{
		get { return Camera.main; }
	}

	/// <summary>
	/// Cached lazy lookup; RequireComponent guarantees a StudioManager on this GameObject.
	/// </summary>
	StudioManager studioManager
	{
		get
		{
			if(_studioManager == null)
			{
				_studioManager = GetComponent<StudioManager>();
			}
			return _studioManager;
		}
	}

	IEnumerator OnApplicationPause(bool pauseStatus)
	{
		yield return new WaitForFixedUpdate();
	}

	void Start()
	{
	}

	void Awake()
	{
		setCurrentCamera(Camera.main);

		studioManager.pageInfos = FindObjectsOfType<PageInfo>().ToList();

		foreach(PageInfo pageInfo in studioManager.pageInfos)
		{			
			ColARTarget tracker = null;

			Page newPage = new Page();
			newPage.code = pageInfo.pageCode;
			newPage.pageInfo = pageInfo;
			
			// This is an exact type comparison, so a subclass of ColARPageInfo or
			// ColARMultiPageInfo matches neither branch, and such a page gets a Page object that
			// is never registered.
			if(pageInfo.GetType() == typeof(ColARPageInfo))
			{
				tracker = pageInfo.gameObject.GetComponent<ColARPageStudioManager>();		
				if(tracker == null)
				{
					tracker = pageInfo.gameObject.GetComponentInParent<ColARPageStudioManager>();
				}
				if(tracker == null)
				{
					// The new container takes the page's old place under the same parent. The page
					// is then reparented with worldPositionStays set to true, so it keeps its
					// world position.
					GameObject trackerGO = new GameObject(pageInfo.pageCode + " Container");
					trackerGO.transform.SetParent(pageInfo.transform.parent, false);
					pageInfo.transform.SetParent(trackerGO.transform, true);
					tracker = trackerGO.AddComponent<ColARPageStudioManager>();
				}

				(tracker as ColARPageStudioManager).Register(newPage);				
			}
			else if(pageInfo.GetType() == typeof(ColARMultiPageInfo))
			{
				tracker = pageInfo.gameObject.GetComponent<ColARMultiPageStudioManager>();		
				if(tracker == null)
				{
					tracker = pageInfo.gameObject.GetComponentInParent<ColARMultiPageStudioManager>();	
				}
				if(tracker == null)
				{
					GameObject trackerGO = new GameObject(pageInfo.pageCode + " Container");
					trackerGO.transform.SetParent(pageInfo.transform.parent, false);
					pageInfo.transform.SetParent(trackerGO.transform, true);
					tracker = trackerGO.AddComponent<ColARMultiPageStudioManager>();
				}

				(tracker as ColARMultiPageStudioManager).Register(newPage);	
			}		
		}

		if(correctTextureButtonGO != null)
		{
			UIEventListener.Get(correctTextureButtonGO).onClick += ToggleCorrectTexture;	
		}

		if(nextTextureButtonGO != null)
		{
			UIEventListener.Get(nextTextureButtonGO).onClick += NextTexture;	
		}

		if(prevTextureButtonGO != null)
		{
			UIEventListener.Get(prevTextureButtonGO).onClick += PreviousTexture;	
		}
	}

	void NextTexture(GameObject sender)
	{
		// Looks for the ColARPageStudioManager on the current page or its parents, so a tracker
		// added on a parent container is found too.
		ColARPageStudioManager psm = studioManager.GetCurrentPage().GetComponentInParent<ColARPageStudioManager>();
		psm.NextTexture();
	}

	void PreviousTexture(GameObject sender)
	{
		ColARPageStudioManager psm = studioManager.GetCurrentPage().GetComponentInParent<ColARPageStudioManager>();
		psm.PreviousTexture();
	}

	/// <summary>
	/// Only checks the current page object itself, not its parents, so when the tracker sits on a
	/// container created in Awake the buttons keep their previous state. With more than one
	/// colouring texture both step buttons are shown; otherwise both are hidden.
	/// </summary>
	public void SetTextureButtonsVisible()
	{
		if(studioManager.GetCurrentPage().GetComponent<ColARPageStudioManager>() != null)
		{
			if(studioManager.GetCurrentPage().GetComponent<ColARPageStudioManager>().ColouringTextures != null && studioManager.GetCurrentPage().GetComponent<ColARPageStudioManager>().ColouringTextures.Count() > 1)
			{
				if(nextTextureButtonGO != null)
				{
					nextTextureButtonGO.SetActive(true);
				}
				if(prevTextureButtonGO != null)
				{
					prevTextureButtonGO.SetActive(true);
				}
			}
			else
			{
				if(nextTextureButtonGO != null)
				{
					nextTextureButtonGO.SetActive(false);
				}
				if(prevTextureButtonGO != null)
				{
					prevTextureButtonGO.SetActive(false);
				}
			}
		}
	}

	void UseCorrectTexture(bool uct)
	{			
		studioManager.GetCurrentPage().GetComponentInParent<ColARPageStudioManager>().UseCorrectTexture();
	}

	/// <summary>
	/// Click handler for correctTextureButtonGO, wired in Awake.
	/// </summary>
	void ToggleCorrectTexture(GameObject sender)
	{
		UseCorrectTexture(!useCorrectTexture);
	}
}
