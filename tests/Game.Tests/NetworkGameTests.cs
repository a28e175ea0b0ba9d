using System;
using System.Diagnostics;
using System.Linq;
using Gui;
using UnityEngine;
using Xunit;

// From login to the adventure map through the game-server stand-in (started as the host starts it).
public class NetworkGameTests : IDisposable
{
    private readonly Process _server;

    public NetworkGameTests()
    {
        _server = GameRun.StartWithServer();
    }

    public void Dispose()
    {
        GameRun.StopServer(_server);
    }

    private static void Login()
    {
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnStartGame"));
    }

    private static bool OnTheMap()
    {
        return GameRunWaits.Until(() => Location.instance != null && Manager.Singleton.FindForm("AdventurePanel") != null
            && GameRun.Texts().Contains("Leadership: 50"), 20);
    }

    private static bool Shown(string theText)
    {
        return GameRunWaits.Until(() => GameRun.Texts().Any(t => t.Contains(theText)), 10);
    }

    [Fact]
    public void LoginEndsOnTheMapWithTheHeroTheServerSent()
    {
        Login();
        Assert.True(OnTheMap());
        Assert.Equal("Player", Tablet.snUserName);
        string[] texts = GameRun.Texts();
        Assert.Contains("Level 1", texts);
        Assert.Contains("Gold: 1 000", texts);
        Assert.Contains("Crystals: 50", texts);
        Assert.Contains("Leadership: 50", texts);
        Assert.Equal(1u, Location.instance.currentNode.uid);
    }

    [Fact]
    public void AServerMessageBoxAndAStoredMailEventReachTheScreen()
    {
        Login();
        Assert.True(OnTheMap());
        Assert.True(Shown("Welcome to the realm!"));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        Assert.True(Shown("You received a gift from Royal Courier"));
        Assert.Contains("Royal Courier sent you a gift.", GameRun.Texts());
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        Assert.Null(Manager.Singleton.FindForm(InfoMessageForm.TypeName));
    }

    [Fact]
    public void MovingToANeighbourNodeIsConfirmedByTheServer()
    {
        Login();
        Assert.True(OnTheMap());
        foreach (string message in new[] { "Welcome to the realm!", "You received a gift from Royal Courier" })
        {
            Assert.True(Shown(message));
            GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        }
        MapNodeWiget forest = Location.instance.getNodeGameObject(2).widget;
        GameRun.Click(forest.FindWidget("node_name"));
        Assert.True(Location.instance.isMoving);
        Assert.True(GameRunWaits.Until(() => Location.instance.currentNode.uid == 2 && !Location.instance.isMoving, 20));
    }

    [Fact]
    public void AVersionMismatchDisconnectsWithItsMessage()
    {
        _server.Kill();
        _server.WaitForExit();
        Environment.SetEnvironmentVariable("GAME_SERVER_VERSION_HASH", "another-version");
        Process server = Program.StartServer();
        Environment.SetEnvironmentVariable("GAME_SERVER_VERSION_HASH", null);
        try
        {
            Login();
            Assert.True(Shown("This version of the game does not match the server."));
            Assert.Null(Location.instance);
        }
        finally
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
