/*
 * Loops a printing animation for as long as the object is enabled. Each pass drops the page from y
 * = 310 to 0 over three seconds, then settles its scale, grows it and fades it out. OnDisable
 * stops the coroutine, so enabling the object again restarts the loop from the top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrintedPageAnimation : MonoBehaviour 
{    
    public GameObject page;
    
    private void OnEnable()
    {
        StartCoroutine(Animate());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Animate()
    {
        const float delay = 1.0f;
        const float printingTime = 3.0f;
        const float wiggleTime = 0.5f;
        const float wiggleDuration = 4.0f;
        const float fadeTime = 0.5f;
    

        while (true)
        {            
            // Each pass first restores full alpha, undoing the fade at the end of the previous
            // pass.
            page.GetComponent<UITexture>().alpha = 1;

            page.transform.localPosition = new Vector3(0, 310, 0);
            page.transform.localScale = new Vector3(1, 0.9f, 1);

            yield return new WaitForSeconds(delay);
            TweenPosition.Begin(page, printingTime, new Vector3(0, 0, 0));
            // Half a second before the slide ends, the page's squashed 0.9 height begins easing
            // back to full scale.
            yield return new WaitForSeconds(printingTime - 0.5f);

            TweenScale.Begin(page, wiggleTime, Vector3.one);
            yield return new WaitForSeconds(wiggleTime);
            // The page then grows to 1.25 and holds for about four seconds before fading.
            TweenScale.Begin(page, wiggleTime, Vector3.one*1.25f);

            yield return new WaitForSeconds(wiggleDuration);

            // The fade takes 0.2 s; the following wait lets it finish before the page jumps back
            // to the top.
            TweenAlpha.Begin(page, 0.2f, 0);

            yield return new WaitForSeconds(fadeTime);
        }
    }
}
