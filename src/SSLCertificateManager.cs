using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

public class SSLCertificateManager : MonoBehaviour
{
    public TextAsset[] Root_Certificates;

    private static List<X509Certificate2> trustedCerts;
    static RemoteCertificateValidationCallback se;
    
    void Awake()
    {
        // The list is static and rebuilt by every Awake, so the last instance to wake decides
        // which certificates are trusted.
        trustedCerts = new List<X509Certificate2>();

        for( int i=0; i<Root_Certificates.Length; i++)
        {
            trustedCerts.Add (new X509Certificate2(Root_Certificates[i].bytes));
        }

        // This callback applies process-wide to every request made through ServicePointManager.
        ServicePointManager.ServerCertificateValidationCallback = TrustCertificate;
        
        // The same bundled certificates are also handed to the Java side for Android networking.
        AndroidJavaClass clazz = new AndroidJavaClass ("com.quiver.SSLCertificateManager");
        for( int i=0; i<Root_Certificates.Length; i++)
        {
            clazz.CallStatic ("addTrustedCertificate", Root_Certificates[i].bytes);
        }
        
        clazz.CallStatic ("trustAdditionalCertificates", true);
    }

    /// <summary>
    /// Accepts when there are no policy errors. Rejects a name mismatch or a missing chain.
    /// Otherwise, when the only chain error is an untrusted root, accepts if any certificate in the chain matches a bundled one by thumbprint.
    /// </summary>
    static bool TrustCertificate(object sender, X509Certificate x509Certificate, X509Chain x509Chain, SslPolicyErrors sslPolicyErrors)
    {
        // all certificates are ok - no need to do extra validation
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }
        
        Logger.LogWarning("AndroidSSLCertificateManager", "TrustCertificate - SSLPolicy Errors: " + sslPolicyErrors.ToString());

        // a trusted root does not make up for a certificate issued to another host
        if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 || x509Chain == null)
        {
            return false;
        }
      
        // a bundled certificate only makes up for an untrusted root, not for other chain errors
        foreach (X509ChainStatus status in x509Chain.ChainStatus)
        {
            if (status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot)
            {
                return false;
            }
        }

        // here we check each certificate in the chain, looking for the thumb print in the list of certificates
        foreach (X509ChainElement element in x509Chain.ChainElements)
        {
            // see if the cert is in our trusted cert list
            X509Certificate2 cert = trustedCerts.Find(obj => obj.Thumbprint == element.Certificate.Thumbprint);
            if (cert != null)
            {
                return true;
            }
        }

        // we couldnt find a certificate - might as well log the certificate chain information for debug
        Logger.LogError("AndroidSSLCertificateManager", "TrustCertificate - Could not find matching certificate for chain:\n" + GetCertificateChainDetails(x509Chain));

        return false;
    }
    
    // log the certificates in the chain
    static string GetCertificateChainDetails(X509Chain x509Chain)
    {
        string result = string.Empty;
        
        // add the subject, serial number and thumb print of each certificate in the chain
        foreach (X509ChainElement element in x509Chain.ChainElements)
        {
            result += element.Certificate.Subject + "\t" + element.Certificate.SerialNumber + "\t" + element.Certificate.Thumbprint + "\n";
        }

        return result;
    }
}
