// Stand-in for the Etcetera Android plug-in: the review prompts shown are recorded.
using System.Collections.Generic;

public static class EtceteraAndroid
{
	// Every review prompt shown in this process, as "title: message".
	public static readonly List<string> ReviewPrompts = new List<string>();

	// The stand-in's user never declines for good, so there is no "don't ask again" to reset.
	public static void resetAskForReview() { }

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore = false)
	{
		ReviewPrompts.Add(title + ": " + message);
	}
}
