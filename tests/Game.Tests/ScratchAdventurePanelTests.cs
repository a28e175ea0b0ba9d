using System;
using System.IO;
using System.Linq;
using Gui;
using SharedTypes;
using UnityEngine;
using Xunit;

// SCRATCH (to be deleted): the adventure map's HUD opens and runs.
public class ScratchAdventurePanelTests
{
    [Fact]
    public void AdventurePanelOpensAndShowsTheHero()
    {
        GameRun.Start();
        TextWriter old = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        string[] texts;
        try
        {
            Tablet.InitSocialNetwork(SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra); // as the login does
            HeroDescription hero = new HeroDescription { level = 4, leadership = 250, money = 12345, crystal = 77, name = "Tester" };
            hero.Exp = 150;
            hero.currentNodeId = 1;
            GameCore.getSession().playerData.description = hero;

            GameObject cam = new GameObject("adventure_camera", typeof(Camera), typeof(BoxCollider), typeof(AdventureCameraMove));
            cam.transform.position = new Vector3(20, 20, -25);
            cam.transform.rotation = Quaternion.Euler(60, 0, 0);
            GameObject location = new GameObject("location");
            location.SetActive(false);
            Location loc = location.AddComponent<Location>();
            loc.adventureCamera = cam;
            loc.locationName = "world_1";
            location.SetActive(true);

            Form form = Manager.Singleton.ActivateForm("AdventurePanel");
            Assert.IsType<AdventurePanel>(form);
            GameRun.Frames(20);
            texts = GameRun.Texts();
            File.WriteAllLines("/tmp/adv_screen.txt", PlayerLoop.LastFrame.Select(d => d.ToString()));
        }
        finally
        {
            Console.SetOut(old);
            File.WriteAllText("/tmp/adv_log.txt", log.ToString());
        }
        Assert.DoesNotContain("Exception:", log.ToString());
        Assert.Contains("Level 4", texts);
        Assert.Contains("Gold: 12 345", texts);
        Assert.Contains("Crystals: 77", texts);
        Assert.Contains("Leadership: 250", texts);
    }
}
