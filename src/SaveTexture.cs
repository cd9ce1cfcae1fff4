/*
 * On a press down, saves the current texture of the active page, but only if that page has been
 * generated and is exactly a ColARPage, not a subclass.
 */
using UnityEngine;

public class SaveTexture : MonoBehaviour
{
    void OnPress(bool state)
    {
        if (state)
        {
            ColARTarget page = ColARManager.Instance.ActivePage;
            if (page != null && page.Generated)
            {
                if (page.GetType() == typeof(ColARPage))
                {
                    (page as ColARPage).SaveCurrentTexture();
                }
            }
        }
    }
}
