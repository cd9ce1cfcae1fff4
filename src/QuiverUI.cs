/*
 * Switches between two prompt screens so that at most one is visible. It starts on the colouring
 * prompt, ShowPickUp swaps to the other screen, and HideScreens turns both off.
 */
using UnityEngine;

public class QuiverUI : MonoBehaviour
{
	public GameObject haveYouColouredScreen;

	public GameObject pickUpScreen;

	private void Start()
	{
		ShowHaveYouColoured();
	}

	private void Update()
	{
	}

	public void ShowHaveYouColoured()
	{
		pickUpScreen.SetActive(value: false);
		haveYouColouredScreen.SetActive(value: true);
	}

	public void ShowPickUp()
	{
		pickUpScreen.SetActive(value: true);
		haveYouColouredScreen.SetActive(value: false);
	}

	public void HideScreens()
	{
		pickUpScreen.SetActive(value: false);
		haveYouColouredScreen.SetActive(value: false);
	}
}
