using UnityEngine;

/// <summary>
/// Puts the page's own translation of key on this object's UILabel or TextMesh. The page hands over
/// its localization manager once the scene has loaded; NGUI's OnLocalize applies a new language.
/// An empty key takes the text the label was made with.
/// </summary>
public class ColARPageLocalize : MonoBehaviour
{
    public string key;

    private ColARPageLocalizationManager manager;

    public ColARPageLocalizationManager localizationManager
    {
        get { return manager; }
        set
        {
            manager = value;
            OnLocalize();
        }
    }

    void OnEnable()
    {
        OnLocalize();
    }

    void OnLocalize()
    {
        if (manager == null)
        {
            return;
        }

        UILabel label = GetComponent<UILabel>();
        TextMesh textMesh = GetComponent<TextMesh>();
        if (string.IsNullOrEmpty(key))
        {
            key = label != null ? label.text : (textMesh != null ? textMesh.text : null);
        }

        if (label != null)
        {
            label.text = manager.Get(key);
        }
        if (textMesh != null)
        {
            textMesh.text = manager.Get(key);
        }
    }
}
