// Stand-in for the Google Analytics v4 plug-in: records the session, events, screens, items and transactions it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Unlike the Google Analytics plug-in, which sends each hit to Google Analytics, every method here
/// only appends one text line to Hits, so nothing leaves the process.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
	// Every hit logged in this process, oldest first, e.g. "event Category:Action:Label:Value metric1=5".
	public static readonly List<string> Hits = new List<string>();

	public void StartSession() { Hits.Add("session start"); }

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Hits.Add("event " + eventCategory + ":" + eventAction + ":" + eventLabel + ":" + value);
	}

	public void LogEvent(EventHitBuilder builder)
	{
		string metrics = string.Concat(builder.customMetrics.Select(m => " metric" + m.Key + "=" + m.Value));
		Hits.Add("event " + builder.GetEventCategory() + ":" + builder.GetEventAction() + ":" + builder.GetEventLabel() + ":" + builder.GetEventValue() + metrics);
	}

	public void LogScreen(string title) { Hits.Add("screen " + title); }

	public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
	{
		Hits.Add("item " + transID + ":" + name + ":" + sku + ":" + category + ":" + price + ":" + quantity + ":" + currencyCode);
	}

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping)
	{
		Hits.Add("transaction " + transID + ":" + affiliation + ":" + revenue + ":" + tax + ":" + shipping);
	}
}

// Stand-in for the plug-in's event hit builder.
public class EventHitBuilder
{
	string category, action, label;
	long value;
	internal readonly SortedDictionary<int, float> customMetrics = new SortedDictionary<int, float>();

	public EventHitBuilder SetEventCategory(string eventCategory) { category = eventCategory; return this; }
	public EventHitBuilder SetEventAction(string eventAction) { action = eventAction; return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { label = eventLabel; return this; }
	public EventHitBuilder SetEventValue(long eventValue) { value = eventValue; return this; }
	public EventHitBuilder SetCustomMetric(int metricNumber, float metricValue) { customMetrics[metricNumber] = metricValue; return this; }
	public string GetEventCategory() { return category; }
	public string GetEventAction() { return action; }
	public string GetEventLabel() { return label; }
	public long GetEventValue() { return value; }
}
