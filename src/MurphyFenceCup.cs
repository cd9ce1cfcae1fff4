using UnityEngine;

/// <summary>
/// The MurphyFence cup.
/// </summary>
public class MurphyFenceCup : MonoBehaviour
{
    public GameObject cupGO;

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {

    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {

    }

    /// <summary>
    /// Shows the or unshows the cup.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowCup(bool show)
    {
        cupGO.SetActive(show);
    }
}
