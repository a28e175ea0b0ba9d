/*
 * Plays from login onto the adventure map, and moves on it, against the game server process held
 * by ServerGameTest. GameRun's static helpers start the game, wait for drawn texts and match the
 * server's log lines. The hero's values, the messages and the map's nodes are the ones the server
 * sends at login. The version test replaces that server with one given a different version hash,
 * and stops it in a finally block so the process ends even when an assertion fails.
 */
using System.Diagnostics;
using Gui;
using Xunit;
using static GameRun;

// From login to the adventure map through the game-server stand-in (started as the host starts it).
public class NetworkGameTests : ServerGameTest
{
    [Fact]
    public void LoginEndsOnTheMapWithTheHeroTheServerSent()
    {
        StartGame();
        Assert.True(OnTheMap());
        Assert.Equal("Player", Tablet.snUserName);
        string[] texts = GameRun.Texts();
        Assert.Contains("Level 1", texts);
        Assert.Contains("Gold: 1 000", texts);
        Assert.Contains("Crystals: 50", texts);
        Assert.Contains("Leadership: 50", texts);
        // The hero starts on node 1.
        Assert.Equal(1u, Location.instance.currentNode.uid);
    }

    [Fact]
    public void AServerMessageBoxAndAStoredMailEventReachTheScreen()
    {
        StartGame();
        Assert.True(OnTheMap());
        Assert.True(Shown("Welcome to the realm!"));
        // The server's message box appears first. Closing it lets the stored gift event show next.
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
        MapNodeWiget forest = Location.instance.getNodeGameObject(2).widget;
        GameRun.Click(forest.FindWidget("node_name"));
        // First the walk must start within 10, then the hero must be on node 2 with the walk
        // finished within 20. GameRunWaits.Until returns false if its condition is not met in
        // time.
        Assert.True(GameRunWaits.Until(() => Location.instance.isMoving, 10));
        Assert.True(GameRunWaits.Until(() => Location.instance.currentNode.uid == 2 && !Location.instance.isMoving, 20));
    }

    [Fact]
    public void AWalkOfTwoLinksGoesByTheOpenNodeBetweenAndArrives()
    {
        Login();
        // the map is dragged to show the ruins, beyond the forest and the locked river
        GameRun.Drag(new Geom2d.Vector(700, 400), new Geom2d.Vector(500, 330));
        // These frames let the drag settle before node 4's label is clicked.
        GameRun.Frames(20);
        GameRun.Click(Location.instance.getNodeGameObject(4).widget.FindWidget("node_name"));
        Assert.True(Logged("tryToMoveToVertex(4) => moveObjectOnGraph(1, 4, 0, 3, false)"));
        Assert.True(GameRunWaits.Until(() => Location.instance.isMoving, 10));
        // The path runs through node 2 and not through node 3.
        Assert.True(Location.instance.getNodeGameObject(2).isOnPath);
        Assert.False(Location.instance.getNodeGameObject(3).isOnPath);
        Assert.True(Logged("setPlayerNodeId(4, false): arrived"));
        Assert.True(GameRunWaits.Until(() => Location.instance.currentNode.uid == 4 && !Location.instance.isMoving, 10));
    }

    [Fact]
    public void AVersionMismatchDisconnectsWithItsMessage()
    {
        // The shared server is stopped first, so the one started with another
        // GAME_SERVER_VERSION_HASH takes its place.
        GameRun.Stop(this.server);
        Process server = GameRun.StartWithServer("GAME_SERVER_VERSION_HASH", "another-version");
        try
        {
            StartGame();
            Assert.True(Shown("This version of the game does not match the server."));
            // No map is built after the mismatch.
            Assert.Null(Location.instance);
        }
        finally
        {
            GameRun.Stop(server);
        }
    }
}
