// Stand-in for NGUI's controls and their events: UIEventListener, EventDelegate, UIButton, UIToggle, UIProgressBar/UISlider, UIInput, UILocalize.
// Host-facing: UIInput.StandInType(go, text) types text into the UIInput on go (onChange), then submits it (onSubmit) as the phone keyboard's Done.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	bool isColliderEnabled { get { Collider c = GetComponent<Collider>(); return c == null || c.enabled; } }

	void OnClick() { if (isColliderEnabled) onClick?.Invoke(gameObject); }
	void OnPress(bool isPressed) { if (isColliderEnabled) onPress?.Invoke(gameObject, isPressed); }

	public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

// Serializable as in NGUI, so Instantiate re-points a copied delegate at the copy's own target.
[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	Callback mCall;
	readonly MonoBehaviour mTarget;
	readonly string mMethodName;

	// As a scene would wire it: a public parameterless method of the target, by name.
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public bool Execute()
	{
		if (mCall == null && mTarget != null) mCall = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mMethodName);
		if (mCall == null) return false;
		mCall();
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list != null) foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	// As NGUI: a button is enabled while its collider is; without a collider, while the component is.
	public bool isEnabled
	{
		get { Collider c = GetComponent<Collider>(); return enabled && (c == null || c.enabled); }
		set
		{
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			else enabled = value;
		}
	}

	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }
}

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	public int group;
	public UIWidget activeSprite;
	public bool startsActive, optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true, mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick()
	{
		Collider c = GetComponent<Collider>();
		if (enabled && (c == null || c.enabled)) value = !value;
	}

	// Checking one toggle of a group unchecks the others; onChange runs with current set to this toggle.
	void Set(bool state)
	{
		if (mIsActive == state) return;
		if (group != 0 && state)
			foreach (UIToggle t in list.ToArray())
				if (t != this && t.group == group) t.Set(false);
		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = null; }
	}
}

public class UIProgressBar : MonoBehaviour
{
	float mValue = 1f;
	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onChange = new List<EventDelegate>(), onSubmit = new List<EventDelegate>();

	string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			if (label != null) label.text = value;
			Run(onChange);
		}
	}

	void Run(List<EventDelegate> list)
	{
		UIInput before = current;
		current = this;
		try { EventDelegate.Execute(list); }
		finally { current = before; }
	}

	public static bool StandInType(GameObject go, string text)
	{
		UIInput input = go != null && go.activeInHierarchy ? go.GetComponent<UIInput>() : null;
		if (input == null) return false;
		input.value = text;
		input.Run(input.onSubmit);
		return true;
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;
	bool mStarted;

	public string value { set { UILabel lbl = GetComponent<UILabel>(); if (lbl != null) lbl.text = value; } }

	void OnEnable() { if (mStarted) OnLocalize(); }
	void Start() { mStarted = true; OnLocalize(); }

	// An empty key takes the label's own text as the key.
	void OnLocalize()
	{
		if (string.IsNullOrEmpty(key))
		{
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}
}
