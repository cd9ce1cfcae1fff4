/*
 * Sets up the dot-day scene. On Start it switches the page found by the code "dotday" to its
 * colouring texture, hides the effects holder, shows the initial dot group and starts the popup
 * effect on this same object. CycleDotEffect later shows a single randomly chosen child of the
 * effects holder.
 */
using UnityEngine;

public class DotDayScene : MonoBehaviour {

	private ColARPage _DotDayPage;

	public GameObject effectsHolderGO;
	private int currentEffectIndex;

	public GameObject initialDotGroupGO;

	#region Properties

	/// <summary>
	/// The page is looked up on the first read and cached, so later reads skip the manager search
	/// while the result is non-null.
	/// </summary>
	public ColARPage DotDayPage {
		get {
			if (_DotDayPage == null) {
				_DotDayPage = ColARManager.Instance.FindPageByCode("dotday") as ColARPage;
			}
			return _DotDayPage;
		}
	}

	#endregion Properties

	void Start () {
		DotDayPage.UseColoringTexture();

		effectsHolderGO.SetActive(false);

		initialDotGroupGO.SetActive(true);

		// starts the effect
		GetComponent< DotDayPopupEffect >().DoEffect();
	}
	
	void Update () {

	}

	private void SelectDotEffect (int idx) {

		effectsHolderGO.SetActive(true);
		initialDotGroupGO.SetActive(false);

		currentEffectIndex = idx;

		for (int i = 0; i < effectsHolderGO.transform.childCount; i++) {
			// Exactly one child stays active: the one whose index matches.
			effectsHolderGO.transform.GetChild(i).gameObject.SetActive(i == currentEffectIndex);
		}
	}

	public void CycleDotEffect () {
		int maxEffects = effectsHolderGO.transform.childCount;
		// If the random pick equals the current index it steps to the next child, wrapping; with 3
		// children and current 2, a pick of 2 becomes (2+1)%3 = 0.
		int newEffect = Random.Range(0, maxEffects);
		if (newEffect == currentEffectIndex) {
			newEffect = ((newEffect + 1) % maxEffects);
		}
		SelectDotEffect(newEffect);
	}
}
