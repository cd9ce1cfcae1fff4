using UnityEngine;

/// <summary>
/// The account screen: a form to log in to or create an account on the account server, and the
/// logout button once logged in. The status label shows the server's answer.
/// </summary>
public class LoginScreen : UIScreen
{
	private static LoginScreen instance;

	public UIInput accountNameInput;
	public UIInput emailInput;
	public UIInput passwordInput;
	public GameObject loginButtonGO;
	public GameObject createAccountButtonGO;
	public GameObject logoutButtonGO;
	public UILabel statusLabel;

	public static LoginScreen Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<LoginScreen>();
			}
			return instance;
		}
	}

	void Start()
	{
		UIEventListener.Get(loginButtonGO).onClick += Login;
		UIEventListener.Get(createAccountButtonGO).onClick += CreateAccount;
		UIEventListener.Get(logoutButtonGO).onClick += Logout;
		if (AccountManager.Instance != null)
		{
			AccountManager.Instance.onLogin += Refresh;
			AccountManager.Instance.onLogout += Refresh;
		}
		Refresh();
	}

	public void Show()
	{
		UIController.Instance.GoToAccountScreen(null);
	}

	void BecameActive()
	{
		Refresh();
	}

	void Login(GameObject sender)
	{
		if (!FormFilled(false))
		{
			return;
		}
		statusLabel.text = "Logging in...";
		AccountManager.Instance.Login(emailInput.value, AccountManager.Instance.md5Hash(passwordInput.value), ShowResult);
	}

	void CreateAccount(GameObject sender)
	{
		if (!FormFilled(true))
		{
			return;
		}
		statusLabel.text = "Creating account...";
		AccountManager.Instance.CreateAccount(accountNameInput.value, emailInput.value, AccountManager.Instance.md5Hash(passwordInput.value), ShowResult);
	}

	void Logout(GameObject sender)
	{
		AccountManager.Instance.Logout();
		statusLabel.text = "Logged out";
	}

	/// <summary>
	/// Email and password are always needed, the account name only to create an account.
	/// </summary>
	bool FormFilled(bool needsAccountName)
	{
		if (string.IsNullOrEmpty(emailInput.value) || string.IsNullOrEmpty(passwordInput.value) || (needsAccountName && string.IsNullOrEmpty(accountNameInput.value)))
		{
			statusLabel.text = needsAccountName ? "Please enter an account name, email address and password." : "Please enter your email address and password.";
			return false;
		}
		return true;
	}

	void ShowResult(bool success, string info)
	{
		Logger.Log(this, "Account server: " + success + " " + info);
		if (success)
		{
			passwordInput.value = string.Empty;
		}
		Refresh();
		statusLabel.text = info;
	}

	/// <summary>
	/// Logged in, only the logout button shows; logged out, the form and its two buttons.
	/// </summary>
	void Refresh()
	{
		bool loggedIn = AccountManager.Instance != null && AccountManager.Instance.LoggedIn;
		NGUITools.SetActive(accountNameInput.gameObject, !loggedIn);
		NGUITools.SetActive(emailInput.gameObject, !loggedIn);
		NGUITools.SetActive(passwordInput.gameObject, !loggedIn);
		NGUITools.SetActive(loginButtonGO, !loggedIn);
		NGUITools.SetActive(createAccountButtonGO, !loggedIn);
		NGUITools.SetActive(logoutButtonGO, loggedIn);
		if (loggedIn)
		{
			statusLabel.text = "Logged in as " + AccountManager.Instance.CurrentAccount.AccountName;
		}
	}
}
