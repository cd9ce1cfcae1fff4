/*
 * On startup, quits the application when Unity reports the build as modified; where that check is
 * unavailable, such as in the editor, the app is treated as authentic.
 */
using UnityEngine;

public class AuthenticityChecker : MonoBehaviour
{
	bool CheckAuthenticity()
	{
		//Can't check on editor or some platforms
		if (Application.genuineCheckAvailable == false)
		{
			Logger.Log(this, "Authenticity check is not available. Defaulting to authentic.");
			return true;
		}

		if (!Application.genuine)
		{
			Logger.LogError(this, "Authenticity check failed! Application has been modified since build.");
			return false;
		}

		Logger.Log(this, "Authenticity check passed");

		return true;
	}

	void Awake()
	{
		if (CheckAuthenticity() == false)
		{
			Application.Quit();
		}
	}
}
