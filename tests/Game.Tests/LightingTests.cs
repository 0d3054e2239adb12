using Start;
using UnityEngine;
using Xunit;
using static Start.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Lighting per streaming area and daytime in a game started from the
    /// menu: the area the camera is in brings its lightmaps, probes and cubemap, for the daytime the
    /// level or the player sets.
    /// </summary>
    public class LightingTests : ProgramTest
    {
        static Renderer Walls(string area)
        {
            return GameObject.Find(area + "/" + area + "Building/Walls").GetComponent<Renderer>();
        }

        /// <summary>
        /// The area is the main one, its lightmap is in a lightmap slot its building uses, its probes
        /// light the scene and its cubemap shows on the HUD.
        /// </summary>
        static bool Lit(string area, string daytime)
        {
            LightmapData[] maps = LightmapSettings.lightmaps;
            int slot = System.Array.FindIndex(maps, m => m.lightmapFar != null && m.lightmapFar.name == Lightmap(area, daytime));
            Texture hud = GameController.sceneGUIController.actualCubemap;
            return StreamingArea.mainArea.name == area && slot >= 0 && Walls(area).lightmapIndex == slot
                && LightmappedArea.LightProbesOwner == StreamingArea.mainArea.lightmappedArea && LightmappedArea.LightProbesOwner.hasLoadedProbes
                && LightmapSettings.lightProbes.name == Probes(area, daytime)
                && hud != null && hud.name == Cube(area, daytime);
        }

        [Fact]
        public void EachAreaAndDaytimeBringsItsLightmapsProbesAndCubemaps()
        {
            BootAndLogIn();
            DemoScript.ChooseAndPlay();
            Until(() => GameController.sceneGUIController != null && GameController.sceneGUIController.pauseMenu.gameModeStartMode && GameController.sceneGUIController.pauseMenu.actualStatus);
            Click(GameController.sceneGUIController.pauseMenu.playButton);
            Until(() => GameController.gameMode.gameStarted);
            Until(() => Lit(RunwayArea, Morning), 10f);
            Assert.Equal(Lightmap(WorldLighting, Morning), LightmapSettings.lightmaps[0].lightmapFar.name);
            Assert.Equal(Cube(RunwayArea, Morning), Walls(RunwayArea).sharedMaterial.GetTexture("_Cube").name);
            Assert.Equal(RealtimeCubemap, GameObject.Find(RunwayArea + "/" + RunwayArea + "Building/Glass").GetComponent<Renderer>().sharedMaterial.GetTexture("_Cube").name);

            // Night set on the runway; the hangar is entered through the settings' start location.
            FGUIGeneralSettingsPanel settings = Gui.fGUIGeneralSettingsPanel;
            dfButton pause = Button("GameGUI/UI Root/GameGUIPanel/PauseButton");
            Click(pause);
            Click(Button("GameGUI/UI Root/PausePanel/SettingsButton"));
            Click(settings.Button_Scenario);
            Assert.Equal(Daytimes, settings.scenarioSettingsPanel.timeOfDayDropDown.Items);
            ((FGUITimePanel)settings.scenarioSettingsPanel.timeOfDayPanel).hour_in.Text = "21";
            Click(settings.transform.Find("CloseButton").GetComponent<dfButton>());
            Click(GameController.sceneGUIController.pauseMenu.playButton);
            Until(() => Walls(RunwayArea).sharedMaterial.GetTexture("_Cube").name == Cube(RunwayArea, Daytimes[3]), 10f);

            Click(pause);
            Click(Button("GameGUI/UI Root/PausePanel/SettingsButton"));
            Click(settings.Button_Scenario);
            FGUIStartLocationPanel homes = (FGUIStartLocationPanel)settings.scenarioSettingsPanel.startLocationPanel;
            Click(homes.nextButton);
            Click(homes.goButton);
            Click(settings.transform.Find("CloseButton").GetComponent<dfButton>());
            Click(GameController.sceneGUIController.pauseMenu.playButton);
            Until(() => Lit(HangarArea, Daytimes[3]), 10f);
            Assert.Equal(Lightmap(WorldLighting, Daytimes[3]), LightmapSettings.lightmaps[0].lightmapFar.name);
        }
    }
}
