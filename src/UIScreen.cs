using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A Generic setup for a UI Screen
/// </summary>
public class UIScreen : MonoBehaviour
{
    /// <summary>
    /// Does nothing; Unity creates MonoBehaviour instances itself, so setup does not belong in a
    /// constructor.
    /// </summary>
    public UIScreen()
    {
    }
}
