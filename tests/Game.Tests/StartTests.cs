/*
 * Runs startup, checks resources, version and message screens, then expects the app to quit only
 * after OK.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTitleAndVersionLoadsTablesAndStopsAtTheDeviceCheck()
	{
		Play.Start();
		Host.Run(300);
		Assert.True(ResourceManager.Instance.IsInitialized());
		Assert.True(Play.Screen("Version " + Host.Version));
		Assert.True(Play.Screen("アプリが改竄されています"));
		// The message must stay up until OK is clicked.
		Assert.False(Host.IsQuit);

		Host.Click("MessageArea/OkButton");
		Host.Run(60);
		Assert.True(Host.IsQuit);
	}
}
