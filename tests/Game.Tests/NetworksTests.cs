using System;
using System.Diagnostics;
using System.IO;
using Gui;
using UnityEngine;
using Xunit;
using Id = SocialNetworkApi.SocialNetworkId;

// The social networks: each one's login through the program's start (the setting social_network, as GameCore reads
// it), with the game-server stand-in.
public class NetworksTests : IDisposable
{
    private readonly Process _server;

    public NetworksTests()
    {
        GameRun.Start();
        _server = Program.StartServer();
    }

    public void Dispose()
    {
        try
        {
            GameCore.socialNetworkID = Id.SocialNetworkDalvetra;
            GameCore.instance.RestartApplication(true);
        }
        finally
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }

    private static bool OnTheMap()
    {
        return GameRunWaits.Until(() => Location.instance != null && GameRun.Texts().Contains("Leadership: 50"), 20);
    }

    private static bool Logged(string theFile, string theText)
    {
        return GameRunWaits.Until(() => File.Exists(theFile) && File.ReadAllText(theFile).Contains(theText), 10);
    }

    private static string ServerLog
    {
        get { return Path.Combine(Application.persistentDataPath, "server.log"); }
    }

    [Fact]
    public void TheGuestPlaysFromTheLoginScreenOnTheDevicesAccount()
    {
        GameCore.socialNetworkID = Id.SocialNetworkGuest;
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnStartGame"));
        Assert.True(OnTheMap());
        Assert.True(Logged(ServerLog, "POST callback.ga.php action=auth deviceUniqueIdentifier=" + SystemInfo.deviceUniqueIdentifier));
        Assert.Contains("new player Player_" + SystemInfo.deviceUniqueIdentifier, File.ReadAllText(ServerLog));
    }
}
