/*
 * Keeps one player account session in step with an HTTP account server: log in, log out, create an
 * account, and sync purchased pack codes in both directions. Each server call is a coroutine that
 * posts JSON built from a private serializable class through WWW, then parses a JSON reply after
 * dropping its first three bytes. Everything shares CurrentAccount and LoggedIn, and assigning
 * LoggedIn raises onLogin or onLogout. Start must run before any other call, because it creates
 * CurrentAccount and subscribes to purchase changes. A successful login saves the account under
 * the "AccountInfo" PlayerPrefs key, and LoadFromPlayerPrefs replays that login later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

public class AccountManager : MonoBehaviour
{
    //Singleton
    static private AccountManager _instance = null;
    /// <summary>
    /// Looks up the component in the scene on first access and caches it; returns null if the scene
    /// has none.
    /// </summary>
    static public AccountManager Instance
    {
        get
        {
            //Attempts to acquire existing instance from the scene.   
            if (_instance == null)
            {
                _instance = FindObjectOfType<AccountManager>();
            }
            //Returns the instance
            return _instance;
        }
    }

    /// <summary>
    /// Saved to PlayerPrefs as JSON after login; PacksBought holds pack codes separated by '\n',
    /// the format AddIAP writes and UpdatePurchasesFromServer splits.
    /// </summary>
    [System.Serializable]
    public class Account
    {
        public string AccountName;
        public string EmailAddress;
        public string PasswordHash;
        public string PacksBought;
        public int MaxDeviceCount;
        public int CurrentDeviceCount;
    }
    /// <summary>
    /// Request body for login, logout and account creation; JsonUtility uses these field names as
    /// the JSON keys, so they must match what the server reads.
    /// </summary>
    [System.Serializable]
    private class jsonAccount
    {
        public string accountname;
        public string email;
        public string passwordhash;
        public string deviceID;
    }
    [System.Serializable]
    private class jsonIapUpdate
    {
        public string email;
        public string passwordhash;
        public string iapcodes;
    }
    /// <summary>
    /// JsonUtility fills fields whose names match keys in the reply; any missing key keeps its
    /// default (false, null or 0).
    /// </summary>
    [System.Serializable]
    private class jsonLoginResponse
    {
        public bool result;
        public string info;
        public string accountname;
        public string emailaddress;
        public string packsbought;
        public int maxdevicecount;
        public int currdevicecount;
    }
    /// <summary>
    /// Also used to parse the reply to addiap.php, which carries only result and info.
    /// </summary>
    [System.Serializable]
    private class jsonCreateAccountResponse
    {
        public bool result;
        public string info;
    }

    public delegate void LoginCallback(bool success, string info);
    public delegate void LogoutCallback(bool success, string info);
    public delegate void CreateAccountCallback(bool success, string info);
    public delegate void AddIAPCallback(bool success, string info);
    public event OnLogin onLogin;
    public event OnLogout onLogout;

    private bool _loggedIn;
    public Account CurrentAccount { get; private set; }
    public bool LoggedIn {
        get
        {
            return _loggedIn;
        }

        // Raises onLogin on true and onLogout on false on every assignment, even when the value is
        // unchanged, so Start's assignment of false raises onLogout.
        private set
        {
            _loggedIn = value;

            if (value)
            {
                if (onLogin != null)
                    onLogin();
            }
            else
            {
                if (onLogout != null)
                    onLogout();
            }
        }
    }

    public delegate void OnLogin();
    public delegate void OnLogout();

    /// <summary>
    /// After this subscription, any purchase change pushes the full purchased list to the server;
    /// that push returns early while logged out.
    /// </summary>
    public void Start()
    {
        IAPManager.Instance.InAppPurchase.changeHandler+= UpdatePurchasesOnServer;
        CurrentAccount = new Account();
        LoggedIn = false;
    }
	
    /// <summary>
    /// Returns true as soon as saved info exists, without waiting for the server; the login result
    /// shows only through LoggedIn and onLogin. The stored hash is sent again unchanged.
    /// </summary>
    public bool LoadFromPlayerPrefs()
    {
        if (PlayerPrefs.HasKey("AccountInfo"))
        {
            Account account = JsonUtility.FromJson<Account>(PlayerPrefs.GetString("AccountInfo"));
            Login(account.EmailAddress, account.PasswordHash, delegate (bool success, string info)
            {

            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// The server logout is started but not awaited, and local state is cleared at once.
    /// </summary>
    public void Logout()
    {
        StartCoroutine(LogOutCO(CurrentAccount.EmailAddress, SystemInfo.deviceUniqueIdentifier, delegate (bool success, string info)
        {

        }));

        // Must come before LoggedIn is set to false, because UpdatePurchasesFromServer returns
        // early when logged out; with false it marks this account's packs as not purchased on the
        // device.
        UpdatePurchasesFromServer(false);
        LoggedIn = false;
        CurrentAccount = new Account();
        PlayerPrefs.DeleteKey("AccountInfo");
    }
    /// <summary>
    /// The callback runs only on a transport error; a successful reply is only logged.
    /// </summary>
    IEnumerator LogOutCO(string email, string deviceID, LogoutCallback callback)
    {
        //Access Url
        string postScoreURL = AppSettings.Instance.accountServerURL + "logout.php";
        jsonAccount account = new jsonAccount
        {
            accountname = string.Empty,
            email = email,
            passwordhash = string.Empty,
            deviceID = deviceID
        };

        string jsonString = JsonUtility.ToJson(account);
            
        var encoding = new System.Text.UTF8Encoding();
        var postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "text/json");
        postHeader.Add("Content-Length", jsonString.Length.ToString());
        WWW request = new WWW(postScoreURL,encoding.GetBytes(jsonString), postHeader);

        // Suspends the coroutine until the request completes or fails.
        yield return request;
        if(request.error != null)
        {
            callback.Invoke(false, request.error);
            Debug.Log("request error: " + request.error);
        }
        else
        {
            Debug.Log(request.text);
        }
    }

    public void Login(string email, string passwordHash, LoginCallback callback)
    {
        StartCoroutine(LoginCO(email, passwordHash, SystemInfo.deviceUniqueIdentifier, callback));        
    }
    IEnumerator LoginCO(string email, string passwordHash, string deviceID, LoginCallback callback)
    {
        //Access Url
        string postScoreURL = AppSettings.Instance.accountServerURL + "login.php";
        jsonAccount account = new jsonAccount
        {
            accountname = string.Empty,
            email = email,
            passwordhash = passwordHash,
            deviceID = deviceID
        };

        string jsonString = JsonUtility.ToJson(account);

        var encoding = new System.Text.UTF8Encoding();
        var postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "text/json");
        postHeader.Add("Content-Length", jsonString.Length.ToString());
        WWW request = new WWW(postScoreURL, encoding.GetBytes(jsonString), postHeader);

        yield return request;
        if (request.error != null)
        {
            callback.Invoke(false, request.error);
            Debug.Log("request error: " + request.error);
        }
        else
        {            
            // Decodes the body after skipping its first three bytes; a body shorter than three
            // bytes makes GetString throw.
            string json = System.Text.Encoding.UTF8.GetString(request.bytes, 3, request.bytes.Length - 3);
            jsonLoginResponse response = JsonUtility.FromJson<jsonLoginResponse>(json);

            // The reply has no password field, so the hash passed in is kept in CurrentAccount for
            // later calls to AddIAP and for the saved login.
            if(response.result)
            {
                CurrentAccount.AccountName = response.accountname;
                CurrentAccount.EmailAddress = response.emailaddress;
                CurrentAccount.MaxDeviceCount = response.maxdevicecount;
                CurrentAccount.CurrentDeviceCount = response.currdevicecount;
                CurrentAccount.PacksBought = response.packsbought;
                CurrentAccount.PasswordHash = passwordHash;

                // LoggedIn must be true before UpdatePurchasesFromServer, which does nothing while
                // logged out; the account is saved only after its fields are filled.
                LoggedIn = true;

                UpdatePurchasesFromServer(true);
                PlayerPrefs.SetString("AccountInfo", JsonUtility.ToJson(CurrentAccount));
                callback.Invoke(true, "Login Successful!");
            }
            else
            {
                callback.Invoke(false, response.info);
            }

            Debug.Log(response.result + "\n" + response.info);
        }
    }

    public void CreateAccount(string accountName, string email, string passwordHash, CreateAccountCallback callback)
    {
        StartCoroutine(CreateAccountCO(accountName, email, passwordHash, SystemInfo.deviceUniqueIdentifier, callback));
    }
    /// <summary>
    /// When creation succeeds, logs in with the same credentials and device ID, then reports
    /// success and uploads purchases. Login errors are not reported at that point.
    /// </summary>
    IEnumerator CreateAccountCO(string accountName, string email, string passwordHash, string deviceID, CreateAccountCallback callback)
    {
        //Access Url
        string postScoreURL = AppSettings.Instance.accountServerURL + "createaccount.php";
        jsonAccount account = new jsonAccount
        {
            accountname = accountName,
            email = email,
            passwordhash = passwordHash,
            deviceID = deviceID
        };

        string jsonString = JsonUtility.ToJson(account);

        var encoding = new System.Text.UTF8Encoding();
        var postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "text/json");
        postHeader.Add("Content-Length", jsonString.Length.ToString());
        WWW request = new WWW(postScoreURL, encoding.GetBytes(jsonString), postHeader);

        yield return request;
        if (request.error != null)
        {
            callback.Invoke(false, request.error);
            Debug.Log("request error: " + request.error);
        }
        else
        {
            string json = System.Text.Encoding.UTF8.GetString(request.bytes, 3, request.bytes.Length - 3);
            jsonCreateAccountResponse response = JsonUtility.FromJson<jsonCreateAccountResponse>(json);

            if (response.result)
            {
                StartCoroutine(LoginCO(email, passwordHash, deviceID, delegate (bool success, string info)
                {
                    // Passes on the login's success flag but always sends the creation message as
                    // info.
                    callback.Invoke(success, "Create Account Successful!");
                    // Uploads packs already bought on this device to the new account; if the login
                    // failed, LoggedIn is false and this returns without sending.
                    UpdatePurchasesOnServer();
                }));
            }
            else
            {
                callback.Invoke(false, response.info);
            }

            Debug.Log(response.result + "\n" + response.info);
        }
    }

    /// <summary>
    /// Sets each listed product's purchased flag to unlock and persists it, then refreshes the
    /// product list. Codes with no matching product are skipped. For example, "a\nb\n" splits into
    /// "a", "b" and "", and the empty code is looked up like the others.
    /// </summary>
    void UpdatePurchasesFromServer(bool unlock)
    {
        if (!LoggedIn)
            return;

        string[] packCodes = CurrentAccount.PacksBought.Split('\n');

        foreach(string iapCode in packCodes)
        {
            ColARInAppPurchase.Product product = IAPManager.Instance.InAppPurchase.GetProduct(iapCode);
            if(product != null)
            {
                product.purchased = unlock;
                product.WritePurchasedFlag();
            }
        }

        IAPManager.Instance.InAppPurchase.UpdateProductList();
    }
    /// <summary>
    /// Sends the complete set of purchased packs, not only changes, so the server receives the
    /// device's whole current list.
    /// </summary>
    public void UpdatePurchasesOnServer()
    {
        if (!LoggedIn)
            return;

        List<string> purchasedPacks = new List<string>();
        foreach (PagePack pack in PagePackManager.Instance.pagePacks)
        {
            if(pack.requiresIAP && pack.iapProduct.purchased == true)
            {
                purchasedPacks.Add(pack.iapCode);
            }
        }

        StartCoroutine(AddIAP(CurrentAccount.EmailAddress, CurrentAccount.PasswordHash, purchasedPacks, delegate (bool success, string info) { }));
    }

    IEnumerator AddIAP(string email, string passwordHash, List<string> purchasedPacks, AddIAPCallback callback)
    {
        //Access Url
        string postScoreURL = AppSettings.Instance.accountServerURL + "addiap.php";

        string iapCodes = string.Empty;
        // Every code is followed by '\n': ["p1","p2"] gives "p1\np2\n", and an empty list gives an
        // empty string.
        foreach (string iapCode in purchasedPacks)
        {
            iapCodes += (iapCode + "\n");
        }

        jsonIapUpdate account = new jsonIapUpdate
        {
            email = email,
            passwordhash = passwordHash,
            iapcodes = iapCodes
        };

        string jsonString = JsonUtility.ToJson(account);

        var encoding = new System.Text.UTF8Encoding();
        var postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "text/json");
        postHeader.Add("Content-Length", jsonString.Length.ToString());
        WWW request = new WWW(postScoreURL, encoding.GetBytes(jsonString), postHeader);

        yield return request;
        if (request.error != null)
        {
            callback.Invoke(false, request.error);
            Debug.Log("request error: " + request.error);
        }
        else
        {
            string json = System.Text.Encoding.UTF8.GetString(request.bytes, 3, request.bytes.Length - 3);
            jsonCreateAccountResponse response = JsonUtility.FromJson<jsonCreateAccountResponse>(json);

            callback.Invoke(response.result, response.info);
            Debug.Log(response.result + "\n" + response.info);
        }
    }

    /// <summary>
    /// Returns the MD5 digest of the UTF-8 bytes as lowercase hex, two characters per byte, so 16
    /// bytes give 32 characters; for example, byte 0x0A becomes "0a".
    /// </summary>
    public string md5Hash(string pass)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] bytes = Encoding.UTF8.GetBytes(pass);
        bytes = md5.ComputeHash(bytes);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach(byte b in bytes)
        {
            sb.Append(b.ToString("x2").ToLower());
        }
        return sb.ToString();
    }
}
