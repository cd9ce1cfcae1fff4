// What `show` prints: the screen as a person sees it — visible labels, buttons, pictures (with their size) and panels, and the app's screen.
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
	public static class ScreenReport
	{
		public static string Build()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("scene: " + Scenes.Current);
			UIController ui = Object.FindObjectOfType<UIController>();
			if (ui != null) sb.AppendLine("screen: " + ui.GetCurrentScreen());
			foreach (GameObject go in Engine.LiveObjects().Where(g => g.activeInHierarchy))
			{
				UIWidget w = go.GetComponent<UIWidget>();
				if (w == null || !w.isVisible) continue;
				if (w is UITexture t && t.mainTexture != null) sb.AppendLine("image " + go.name + ": " + t.mainTexture.width + "x" + t.mainTexture.height);
				if (w is UILabel label && label.text.Length > 0) sb.AppendLine("label " + go.name + ": " + label.text);
				else if (go.GetComponent<Collider>() is Collider c && c.enabled) sb.AppendLine("button " + go.name + (w is UISprite s && s.spriteName != go.name ? " (" + s.spriteName + ")" : ""));
			}
			return sb.ToString();
		}
	}
}
