// Job 1, boot: the loader scene unpacks the bundled pack and loads the main scene.
using System.IO;
using Xunit;

namespace Tests
{
	public class BootTests
	{
		[Fact]
		public void BootUnpacksBundledPackAndLoadsMainScene()
		{
			HostRun run = HostRun.Start("wait 5; show");
			Assert.True(Directory.GetFiles(Path.Combine(run.DataFolder, "DLC"), "*", SearchOption.AllDirectories).Length > 0, run.Output);
			Assert.Contains("UnpackedBundledContentsVersion", run.PlayerPrefs);
			Assert.Contains("IsFirstRun", run.PlayerPrefs);
			Assert.Contains("scene: Main", run.Output);
		}
	}
}
