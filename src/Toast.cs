/*
 * Shows queued text messages in one label and removes each one once it is older than the message
 * lifetime; the toast object is hidden when none remain. Messages are added by text and removed by
 * text, and every change rebuilds the label. A single lifetime field serves all messages, and each
 * AddMessage call overwrites it. OnDeviceOrientationChange moves and rotates the toast to suit the
 * device orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Toast manages on-screen messages presented to the user.
/// </summary>
public class Toast : MonoBehaviour
{
	public static readonly float DefaultMessageLifetime = 3.0f;

    private class ToastMessage
    {
        public string Message { get; private set; }
        /// <summary>
        /// Taken from RealTime.time when the message is created. Update compares it with the
        /// current time.
        /// </summary>
        public float TimeStamp { get; private set; }

        public ToastMessage(string m)
        {
            this.Message = m;
            this.TimeStamp = RealTime.time;
        }
    }

    public UILabel toastLabel;
    public Transform toastTransform;

    private List<ToastMessage> toastMessages = new List<ToastMessage>();
    private float MessageLifetime = DefaultMessageLifetime;

	#region Instance
	private static Toast instance;

	public static Toast Instance
	{
		get
		{
			if (instance == null)
			{
				// Looked up once in the scene and then cached. It stays null if the scene has no
				// Toast.
				instance = GameObject.FindObjectOfType<Toast>();
			}
			return instance;
		}
	}
	#endregion

	/// <summary>
	/// Adds a message to the on-screen list in a non-threadsafe way.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void AddMessage(string msg, float lifetime)
	{
	    ToastMessage tm = new ToastMessage(msg);
	    this.toastMessages.Add(tm);

        // Affects messages already listed as well. Example: a message added 5 seconds ago under a
        // 10-second lifetime disappears on the next Update if this call passes 3.
        MessageLifetime = lifetime;

	    this.RebuildLabel();
	}

	/// <summary>
	/// Adds a message to the on-screen list in a non-threadsafe way.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void AddMessage(string msg)
	{
		ToastMessage tm = new ToastMessage(msg);
		this.toastMessages.Add(tm);

		MessageLifetime = DefaultMessageLifetime;
		
		this.RebuildLabel();
	}

	public void RemoveMessages(string msg)
	{
	    if (this.toastMessages.Count <= 0)
	        return;

	    // Walks backward so RemoveAt does not shift items not yet visited. Every message with
	    // equal text is removed, not only the first.
	    for (int i = this.toastMessages.Count - 1; i >= 0 ; i--)
	    {
	        if (this.toastMessages[i].Message == msg)
	        {
	            this.toastMessages.RemoveAt(i);
	        }
	    }

        this.RebuildLabel();
    }

    public void Awake()
    {
        // The list is empty at start, so this hides the toast until the first message arrives.
        this.RebuildLabel();
    }

    public void Update()
    {
	    if (this.toastMessages.Count > 0)
	    {
	        // Example: a message stamped at 10 s with a lifetime of 3 s is removed on the first
	        // frame after 13 s.
	        int count = this.toastMessages.RemoveAll(m => m.TimeStamp < RealTime.time - MessageLifetime);
	        if (count > 0)
	            this.RebuildLabel();
	    }
	}

    private void RebuildLabel()
    {
        if(this.toastMessages.Count == 0)
        {
            NGUITools.SetActive(this.toastTransform.gameObject, false);
            toastLabel.text = string.Empty;
        }
        else
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.toastMessages.Count; ++i)
            {
                sb.Append(this.toastMessages[i].Message);
                // Adds a newline only between messages, never after the last one.
                if (i < this.toastMessages.Count - 1)
                    sb.AppendLine();
            }
            
            toastLabel.text = sb.ToString();
            NGUITools.SetActive(this.toastTransform.gameObject, true);

            //constrain the overflow width, so white text is always readable
            float pixelSize = UIRoot.GetPixelSizeAdjustment(this.gameObject) * Screen.width;
            toastLabel.overflowWidth = (int)(pixelSize * 0.85f);
        }
    }

    /// <summary>
    /// Handle device orientation change in game
    /// </summary>
    public void OnDeviceOrientationChange(float angle)
    {
        float angleOfRotation = 0f;
        Vector3 moveByValue = new Vector3();

        if (UIController.Instance != null)
        {
            // Portrait, face up, face down and any other orientation place the toast 300 units
            // below center with no rotation. Upside down places it 300 above and turns it 180
            // degrees. Landscape places it 35% of the UI width to one side, turned 90 or 270
            // degrees. Nothing moves if UIController has no instance.
            switch (UIController.Instance.CurrentOrientation)
            {
                case DeviceOrientation.Portrait:
                case DeviceOrientation.FaceUp:
                case DeviceOrientation.FaceDown:
                {
                    angleOfRotation = 0.0f;
                    moveByValue = new Vector3(0.0f, -300, 0.0f);
                }
                    break;
                case DeviceOrientation.LandscapeRight:
                {
                    angleOfRotation = 90.0f;
                    moveByValue = new Vector3(UIController.Instance.UIActualWidth*0.35f, 0.0f, 0.0f);
                }
                    break;
                case DeviceOrientation.LandscapeLeft:
                {
                    angleOfRotation = 270.0f;
                    moveByValue = new Vector3(-UIController.Instance.UIActualWidth*0.35f, 0.0f, 0.0f);
                }
                    break;
                case DeviceOrientation.PortraitUpsideDown:
                {
                    angleOfRotation = 180.0f;
                    moveByValue = new Vector3(0.0f, 300, 0.0f);
                }
                    break;
                default:
                {
                    angleOfRotation = 0.0f;
                    moveByValue = new Vector3(0.0f, -300, 0.0f);
                }
                    break;
            }

            this.toastTransform.localPosition = moveByValue;
            this.toastTransform.localRotation = Quaternion.Euler(0.0f,0.0f,angleOfRotation);
        }
    }
}
