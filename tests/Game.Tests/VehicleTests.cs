/*
 * Flies the trainer and the helicopter through the game scene that the Start program builds, and
 * checks flight, stabilizer, crashes, resets, battery, weapons, pickups and landing. Flight and
 * Rig hold the shared steps: Flight resets static state, loads the scene, presses Play and drives
 * the input controller's channels, while Rig adds AI opponents, pins vehicles in place and taps
 * inputs. VehicleTests loads the scene directly, and each test gets a fresh instance whose
 * constructor calls FreshProgram first; FlightFromTheMenuTests goes through boot, login and the
 * menu instead. All timing comes from EngineLoop, so each assertion follows a RunFor or a RunUntil
 * with a limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game scene as the Start program builds it, its free-flight mode started from the start
    /// panel's Play button, flown through the input controller's channels.
    /// </summary>
    internal static class Flight
    {
        /// <summary>
        /// The game's static state as a fresh program has it (the tests share one process), and
        /// the scenes and prefabs registered.
        /// </summary>
        public static void FreshProgram()
        {
            // Cleared so a scenario, mode, track or vehicle chosen by an earlier test is not
            // picked up when the next scene loads.
            FGameData.actualScenario = null;
            FGameData.actualGameMode = null;
            FGameData.actualTrack = null;
            FGameData.actualVehicle = null;
            GameController.gamePaused = false;
            GameController.startStatus = FGameStartStatus.NotSetUp;
            GameController.timer = null;
            Time.timeScale = 1f;
            GameHost.RegisterScenes();
        }

        public static FInputController Sticks
        {
            // Read on every use, so it always returns whichever input controller MainController
            // holds at that moment, including after a new scene load.
            get { return MainController.inputController; }
        }

        /// <summary>
        /// The registered vehicle prefab, to add parts before the scene loads it.
        /// </summary>
        public static GameObject TrainerPrefab()
        {
            // Changes made to this prefab before Play are carried by the vehicle the scene spawns,
            // as the battery test uses.
            return (GameObject)Resources.Load(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Vehicle);
        }

        public static void LoadScene()
        {
            EngineLoop.LoadSceneNow(GameCatalogue.Scenario);
        }

        /// <summary>
        /// Loads the scene (scenes registered before) with its free flight or the catalogue's game
        /// mode named, waits for the start panel, runs ready (the player's choices before Play),
        /// presses Play and waits for the mode to start.
        /// </summary>
        public static VehicleController Play(Action ready = null, string mode = GameCatalogue.FreeFlight)
        {
            LoadScene();
            // Set right after the load and before any frame runs, so the scene starts the mode
            // named here.
            UnityEngine.Object.FindObjectOfType<SceneControllerGame>().gameModeName = mode;
            FGUIPauseMenu start = null;
            // The condition assigns start as a side effect; && short-circuits, so start is set
            // only once the local player has a vehicle, and it holds the pause menu when the wait
            // ends.
            Assert.True(EngineLoop.RunUntil(() => GameController.sceneGUIController != null && GameController.localPlayer != null
                && GameController.localPlayer.actualVehicle != null
                && (start = GameController.sceneGUIController.pauseMenu).gameModeStartMode && start.actualStatus, 3000));
            if (ready != null)
            {
                ready();
            }
            // DoClick must report the click was taken; the wait that follows then checks the mode
            // actually started.
            Assert.True(start.playButton.DoClick());
            Assert.True(EngineLoop.RunUntil(() => GameController.gameMode.gameStarted, 3000));
            return GameController.localPlayer.actualVehicle;
        }

        /// <summary>
        /// The throttle stick: an axis from -1 (idle) to 1 (full); the channel maps it to 0..1.
        /// </summary>
        public static void Throttle(float value)
        {
            // Maps 0..1 onto the stick's -1..1: 0 gives -1, 0.3 gives -0.4, 1 gives 1.
            Sticks.SetInput(InputId.Throttle, value * 2f - 1f);
        }

        /// <summary>
        /// The trainer's motor arms on a throttle move (turn-on mode Simple): stick down, then up.
        /// </summary>
        public static void ArmAndThrottle(float value)
        {
            Throttle(0f);
            // The stick stays at idle for 0.2 s so the motor sees the down-then-up move that arms
            // it.
            EngineLoop.RunFor(0.2f);
            Throttle(value);
        }

        public static float Bank(Transform t)
        {
            // DeltaAngle turns the 0..360 euler angle into a signed bank: 350 becomes -10, so
            // level reads 0 and the two sides have opposite signs.
            return Mathf.DeltaAngle(0f, t.eulerAngles.z);
        }

        public static Vector3 HomeSpawn()
        {
            return GameController.vehicleHomesController.GetVehicleHome(GameSceneBuilder.StartHome).spawnPosition.position;
        }
    }

    /// <summary>
    /// The pilot's actions: other pilots, holding a plane still, pressing an input.
    /// </summary>
    internal static class Rig
    {
        /// <summary>
        /// Another pilot in the round, in the trainer; its vehicle spawns when the mode starts.
        /// </summary>
        public static FPlayer Opponent(string name, string team = "default")
        {
            // Made as an AI pilot that is not local, with its team set before it joins, so team
            // rules apply from the first shot.
            FPlayer pilot = GameHost.Make<FPlayer>(name, null, p => { p.PlayerName = name; p.isLocal = false; p.isAi = true; p.wantedTeamIdentifier = team; });
            // Added with the catalogue's trainer; called from Play's ready step, before Play is
            // pressed.
            GameController.gameMode.AddPlayer(new FGameModePlayer { player = pilot, vehicleName = GameCatalogue.Vehicle });
            return pilot;
        }

        /// <summary>
        /// Holds a vehicle still, level, in the air, long enough for the repair of a pad it left
        /// (its landing gear's) to end.
        /// </summary>
        public static void Hold(VehicleController vc, Vector3 position)
        {
            // Kinematic so gravity and forces stop moving it; Hold never turns this back off, so
            // the vehicle stays pinned until moved again.
            vc.this_rigidbody.isKinematic = true;
            // Identity rotation levels it and points it along +z, which the shooting tests rely on
            // for aiming.
            vc.this_transform.rotation = Quaternion.identity;
            vc.this_transform.position = position;
            EngineLoop.RunFor(0.5f);
        }

        /// <summary>
        /// The GUI sounds' source of the sound named, which it gets when the sound first plays (null
        /// until then).
        /// </summary>
        public static AudioSource GuiSound(string sound)
        {
            // FirstOrDefault gives null when no source has been given that clip yet.
            return GuiSoundController.instance.GetComponents<AudioSource>().FirstOrDefault(s => s.clip != null && s.clip.name == sound);
        }

        public static void Press(InputId id)
        {
            // Held for 0.1 s, then released and followed by 0.5 s so the effect of the press has
            // time to show.
            Flight.Sticks.SetInput(id, 1f);
            EngineLoop.RunFor(0.1f);
            Flight.Sticks.SetInput(id, 0f);
            EngineLoop.RunFor(0.5f);
        }
    }

    /// <summary>
    /// The vehicle's features (flight, stabilizer, crash and reset, battery, weapons and pickups) on the Start program's trainer in its game scene,
    /// and the rules they rest on.
    /// </summary>
    public class VehicleTests : EngineTest
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so the static reset runs before each one.
        /// </summary>
        public VehicleTests()
        {
            Flight.FreshProgram();
        }

        [Fact]
        public void TrainerGainsSpeedOnThrottleWithItsEngineSoundAndBanksOnTheStick()
        {
            VehicleController vc = Flight.Play();
            // Only speed along the nose counts, so sideways or vertical motion at start does not
            // count as gained speed.
            float speed0 = Vector3.Dot(vc.this_rigidbody.velocity, vc.this_transform.forward);
            PropellerEngineSoundController sound = Assert.IsType<PropellerEngineSoundController>(vc.engines[0].soundController);
            Assert.False(sound.idleSource.isPlaying);
            FGUILedBarIndicator rpm = GameController.sceneGUIController.rpmsLedBar;
            Assert.Equal(0, rpm.litLeds);

            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(2f);
            // The HUD's RPM bar follows the throttle.
            Assert.Equal(10, rpm.litLeds);
            Assert.True(rpm.leds.All(l => l.IsVisible));
            float speed = Vector3.Dot(vc.this_rigidbody.velocity, vc.this_transform.forward);
            Assert.True(speed > speed0 + 30f, "forward speed " + speed0 + " -> " + speed);
            // Full throttle with no stick input must not roll the plane beyond 2° either way.
            Assert.True(Mathf.Abs(Flight.Bank(vc.this_transform)) < 2f);
            Assert.True(sound.highSource.isPlaying && sound.idleSource.isPlaying);
            float fullPitch = sound.highSource.pitch;
            float fullVolume = sound.highSource.volume;
            // At full power the high source is expected louder than the idle one; both keep
            // playing.
            Assert.True(fullVolume > sound.idleSource.volume);

            Flight.Throttle(0.3f);
            EngineLoop.RunFor(0.2f);
            Assert.True(sound.highSource.pitch < fullPitch && sound.highSource.volume < fullVolume, "pitch " + sound.highSource.pitch + " volume " + sound.highSource.volume);
            Assert.Equal(3, rpm.litLeds);
            // Full power again before the bank input, so the plane keeps its speed while it rolls.
            Flight.Throttle(1f);

            Flight.Sticks.SetInput(InputId.Bank, 1f);
            EngineLoop.RunFor(1f);
            Assert.True(Flight.Bank(vc.this_transform) > 5f, "bank " + Flight.Bank(vc.this_transform));
        }

        [Fact]
        public void StabilizerCountersABankMoreTheEasierTheDifficulty()
        {
            VehicleController vc = Flight.Play(() =>
            {
                // Arcade physics off and gravity off before Play, so the bank is held only by the
                // stabilizer through the aileron servo.
                MainController.SetArcadePhysics(false);
                GameController.localPlayer.actualVehicle.this_rigidbody.useGravity = false;
            });
            BasicServo aileron = ((RCVehicleController)vc).servos[0];
            FDifficultyMode[] modes = { FDifficultyMode.Beginner, FDifficultyMode.Medium, FDifficultyMode.Advanced, FDifficultyMode.Pro };
            float[] deflection = new float[modes.Length];
            float[] bank = new float[modes.Length];
            for (int i = 0; i < modes.Length; i++)
            {
                MainController.OnDifficultyModeChange(modes[i]);
                // Each difficulty starts from the same state: banked 30°, not spinning, 60 units
                // per second forward.
                vc.this_transform.rotation = Quaternion.Euler(0f, 0f, 30f);
                vc.this_rigidbody.angularVelocity = Vector3.zero;
                vc.this_rigidbody.velocity = vc.this_transform.forward * 60f;
                EngineLoop.RunFor(0.8f);
                // The aileron's local x rotation is read as a signed angle; a larger negative
                // value means a stronger push back toward level.
                deflection[i] = Mathf.DeltaAngle(0f, aileron.targetTransform.localEulerAngles.x);
                bank[i] = Flight.Bank(vc.this_transform);
            }

            // Each easier mode must deflect at least 2° more than the next harder one, and
            // Advanced at least 1°.
            Assert.True(deflection[0] < deflection[1] - 2f && deflection[1] < deflection[2] - 2f && deflection[2] < -1f, string.Join(" ", deflection));
            // Precision 1 compares after rounding to one decimal place, so Pro must deflect by
            // less than about 0.05°.
            Assert.Equal(0f, deflection[3], 1);
            Assert.True(bank[0] < 29f, "beginner bank " + bank[0]);
            Assert.True(bank[3] > 29.5f, "pro bank " + bank[3]);
        }

        [Fact]
        public void CrashIntoTheGroundRespawnsAtHomeWithHealthAndBatteryRestored()
        {
            VehicleController vc = Flight.Play();
            FAccountBase account = FAccountsManager.sharedManager.CurrentAccount;
            // The deaths stat is read before flying, so the check compares it with this count plus
            // one.
            long deaths = account.GetStat("Dths", 0L);
            Vector3? crashedAt = null;
            vc.onVehicleDestroyed += (v, damage) => crashedAt = v.this_transform.position;
            Flight.ArmAndThrottle(1f);
            // Negative pitch climbs; the plane must pass 100 units high before the dive starts.
            Flight.Sticks.SetInput(InputId.Pitch, -0.5f);
            Assert.True(EngineLoop.RunUntil(() => vc.this_transform.position.y > 100f, 900), "at " + vc.this_transform.position);
            // Flying under power draws on the battery, so the respawn's refill can be seen
            // afterward.
            Assert.True(vc.battery.charge < vc.battery.capacity);

            // Nose down into a dive.
            Flight.Sticks.SetInput(InputId.Pitch, 1f);
            // forward.y below -0.7 means the nose points more than about 44° below horizontal; the
            // wait also ends early if the plane has already crashed.
            Assert.True(EngineLoop.RunUntil(() => vc.this_transform.forward.y < -0.7f || crashedAt != null, 600), "at " + vc.this_transform.position);
            Flight.Sticks.SetInput(InputId.Pitch, 0.3f);
            Assert.True(EngineLoop.RunUntil(() => crashedAt != null, 900), "no crash, at " + vc.this_transform.position);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == Prefabs.CrashSound);
            // Sticks go neutral before the respawn so the restored plane is not flown off from its
            // home.
            Flight.Sticks.SetInput(InputId.Pitch, 0f);
            Flight.Throttle(0f);
            Assert.False(vc.active);
            Assert.Equal(deaths + 1, account.GetStat("Dths", 0L));
            // At the ground's surface, not through it (the plane is 9 units long).
            Assert.InRange(crashedAt.Value.y, 0f, 9f);

            // The same controller object is reactivated at home; no new vehicle is made.
            Assert.True(EngineLoop.RunUntil(() => vc.active, 600));
            Assert.Same(vc, GameController.localPlayer.actualVehicle);
            Assert.True((vc.spawnTransform.position - Flight.HomeSpawn()).magnitude < 1f, "at " + vc.this_transform.position);
            Assert.Equal(vc.maxHealth, vc.actualHealth);
            Assert.Equal(vc.battery.capacity, vc.battery.charge, 2);
        }

        [Fact]
        public void ResetInputBringsTheVehicleBackToItsHome()
        {
            VehicleController vc = Flight.Play();
            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(2f);
            Vector3 away = vc.this_transform.position;
            Assert.True((away - Flight.HomeSpawn()).magnitude > 50f);

            // Held for a single frame only; a short tap is expected to be enough for the reset.
            Flight.Sticks.SetInput(InputId.Reset, 1f);
            EngineLoop.Step();
            Flight.Sticks.SetInput(InputId.Reset, 0f);
            // Throttle back to idle so the plane does not fly off once it is back home.
            Flight.Throttle(0f);
            // The vehicle must first turn inactive quickly, then active again at home, like a
            // respawn.
            Assert.True(EngineLoop.RunUntil(() => !vc.active, 60));
            Assert.True(EngineLoop.RunUntil(() => vc.active, 600));
            Assert.True((vc.spawnTransform.position - Flight.HomeSpawn()).magnitude < 1f, "at " + vc.this_transform.position);
            Assert.Equal(vc.maxHealth, vc.actualHealth);
        }

        [Fact]
        public void EmptyBatteryStopsTheMotorAndColdFusionKeepsTheCharge()
        {
            RCVehicleController prefabPlane = Flight.TrainerPrefab().GetComponent<RCVehicleController>();
            // Both set on the prefab before Play, so the spawned trainer starts with a 0.1 charge
            // that full throttle drains in under 1.3 s.
            prefabPlane.battery.capacity = 0.1f;
            prefabPlane.battery.charge = 0.1f;
            VehicleController vc = Flight.Play();
            int depleted = 0;
            vc.battery.onBatteryDepleted += () => depleted++;
            BasicEngine motor = vc.engines[0];

            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(0.3f);
            Assert.True(motor.actualThrottle > 0.5f);
            EngineLoop.RunFor(1f);
            Assert.Equal(0f, vc.battery.charge);
            // The depleted event must fire exactly once, even though the battery stays empty
            // afterward.
            Assert.Equal(1, depleted);
            Assert.Equal(0f, motor.actualThrottle);

            GameController.gameMode.ApplyColdFusionMode(true);
            // Cold fusion is switched on before the recharge; the charge is then expected to stay
            // at 0.1 under full throttle.
            vc.battery.Recharge(0.1f);
            EngineLoop.RunFor(1f);
            Assert.True(motor.actualThrottle > 0.5f);
            Assert.Equal(0.1f, vc.battery.charge);

            // With allowColdFusionMode false, the same request to turn it on must have no effect,
            // so the battery drains to 0 again.
            GameController.gameMode.allowColdFusionMode = false;
            GameController.gameMode.ApplyColdFusionMode(true);
            EngineLoop.RunFor(1f);
            Assert.Equal(0f, vc.battery.charge);
        }

        [Fact]
        public void FlyingIntoTheGunPickupFitsAPooledGunInTheNoseBay()
        {
            VehicleController vc = Flight.Play();
            Assert.Null(vc.addonController.currentAddon);
            Transform pickup = GameObject.Find(GameSceneBuilder.GunPickup).transform;
            // 100 units behind the pickup along z, held long enough to show that being near it
            // fits nothing.
            Rig.Hold(vc, pickup.position + new Vector3(0f, 0f, -100f));
            Assert.Null(vc.addonController.currentAddon);

            vc.this_transform.position = pickup.position;
            EngineLoop.RunFor(0.2f);
            // The gun is expected in addon slot 1, taken from a pool, active, and parented to that
            // slot's holder.
            FVehicleAddonWeapon gun = Assert.IsType<FVehicleAddonWeapon>(vc.addonController.addonSlots[1].addon);
            Assert.True(gun.isPooled && gun.active);
            Assert.Same(vc.addonController.addonSlots[1].holder, gun.transform.parent);
        }

        [Fact]
        public void ShellsSpareATeammateUnlessFriendlyFireIsOn()
        {
            FPlayer wing = null;
            FPlayer red = null;
            VehicleController vc = Flight.Play(() =>
            {
                // Team choices are made in the ready step, before Play, so the Duel mode starts
                // with two blue pilots and one red.
                GameController.localPlayer.wantedTeamIdentifier = "blue";
                wing = Rig.Opponent("Wing", "blue");
                red = Rig.Opponent("Red", "red");
            }, GameCatalogue.Duel);
            // The local plane is held level facing +z, with the target placed 60 units ahead and
            // the other pilot 500 units to the side.
            Rig.Hold(vc, new Vector3(0f, 200f, 0f));
            Rig.Hold(red.actualVehicle, new Vector3(500f, 200f, 60f));
            Rig.Hold(wing.actualVehicle, new Vector3(0f, 200f, 60f));
            Rig.Press(InputId.AddonTrigger);
            // The teammate ahead takes no damage while friendly fire is off.
            Assert.Equal(wing.actualVehicle.maxHealth, wing.actualVehicle.actualHealth);

            Rig.Hold(wing.actualVehicle, new Vector3(-500f, 200f, 60f));
            Rig.Hold(red.actualVehicle, new Vector3(0f, 200f, 60f));
            Rig.Press(InputId.AddonTrigger);
            // The red plane ahead loses exactly one shell's damage.
            Assert.Equal(red.actualVehicle.maxHealth - Prefabs.ShellDamage, red.actualVehicle.actualHealth);

            ((FGameMode_DeathMatch_rcp3)GameController.gameMode).allowFriendlyFire = true;
            Rig.Hold(red.actualVehicle, new Vector3(500f, 200f, 60f));
            Rig.Hold(wing.actualVehicle, new Vector3(0f, 200f, 60f));
            Rig.Press(InputId.AddonTrigger);
            Assert.Equal(wing.actualVehicle.maxHealth - Prefabs.ShellDamage, wing.actualVehicle.actualHealth);
        }

        [Fact]
        public void PickupsRechargeAndRepairTheLocalPilotOnly()
        {
            FPlayer red = null;
            VehicleController vc = Flight.Play(() => red = Rig.Opponent("Red"));
            VehicleController redPlane = red.actualVehicle;
            Transform battery = GameObject.Find(GameSceneBuilder.BatteryPickup).transform;
            Transform repair = GameObject.Find(GameSceneBuilder.RepairPickup).transform;
            // Off the runway, whose pad would repair them (the other plane first: both stand at its start).
            Rig.Hold(redPlane, new Vector3(0f, 200f, -600f));
            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(1f);
            Flight.Throttle(0f);
            // A second of full throttle leaves the battery below capacity, so the battery pickup's
            // effect can be seen.
            Assert.True(vc.battery.charge < vc.battery.capacity);
            Rig.Hold(vc, new Vector3(0f, 200f, -500f));
            // Each plane takes 50 damage from the other; the asserts below expect 50 health left.
            vc.ApplyDamage(new FDamage(50f) { Owner = red });
            redPlane.ApplyDamage(new FDamage(50f) { Owner = GameController.localPlayer });

            Rig.Hold(redPlane, repair.position);
            // The red plane stays at 50 on the repair pickup because it is not the local pilot.
            Assert.Equal(50f, redPlane.actualHealth);
            Rig.Hold(vc, battery.position);
            Assert.Equal(vc.battery.capacity, vc.battery.charge);
            // The battery pickup fills the battery but leaves health unchanged.
            Assert.Equal(50f, vc.actualHealth);
            Rig.Hold(vc, repair.position);
            // The repair pickup raises the local plane from 50 to 80.
            Assert.Equal(80f, vc.actualHealth);
        }
    }

    /// <summary>
    /// The vehicle from the program's start: the vehicle, its colour and
    /// the physics chosen in the menu, flown from its home in the game scene the builders make.
    /// </summary>
    public class FlightFromTheMenuTests : ProgramTest
    {
        /// <summary>
        /// Single player, the airfield's free flight with realistic or arcade physics, the vehicle,
        /// Play, and Play on the start panel.
        /// </summary>
        static VehicleController FromMenu(string vehicle, bool realistic)
        {
            BootAndLogIn();
            // Picks free flight, single player, the given vehicle and realistic or arcade physics,
            // then plays from the menu.
            DemoScript.ChooseAndPlay(GameCatalogue.FreeFlight, "SinglePlayerButton", null, vehicle, realistic ? "RealisticModeButton" : "ArcadeModeButton");
            // Waits until the scene's start panel is up and active before pressing its Play
            // button.
            Until(() => GameController.sceneGUIController != null && GameController.sceneGUIController.pauseMenu.gameModeStartMode && GameController.sceneGUIController.pauseMenu.actualStatus);
            Click(GameController.sceneGUIController.pauseMenu.playButton);
            Until(() => GameController.gameMode.gameStarted);
            return GameController.localPlayer.actualVehicle;
        }

        static Vector3 Home(string name)
        {
            return GameController.vehicleHomesController.GetVehicleHome(name).spawnPosition.position;
        }

        [Fact]
        public void TheHelicopterStandsOnTheHelipadInThePilotsColourAndFliesOnTheSticks()
        {
            VehicleController heli = FromMenu(GameCatalogue.Heli, true);
            Assert.Equal(GameCatalogue.Heli, heli.name);
            Material paint = heli.graphics.GetComponentInChildren<MeshRenderer>().sharedMaterial;
            // The paint must differ from white and match the colour the local player chose.
            Assert.NotEqual(paint.color, Color.white);
            Assert.Equal(GameController.localPlayer.chosenColor, paint.color);
            EngineLoop.RunFor(0.5f);
            // After 0.5 s of settling the helicopter must still stand within 0.1 units of the
            // helipad home, almost motionless.
            Assert.True((heli.spawnTransform.position - Home(GameSceneBuilder.Helipad)).magnitude < 0.1f, "at " + heli.this_transform.position);
            Assert.True(heli.thisRigidbodyVelocityMagnitude < 1f);

            // Throttle 0.7 climbs above 20 units within 1.5 s, and 0.5 is then used to hold height
            // while flying.
            Flight.ArmAndThrottle(0.7f);
            EngineLoop.RunFor(1.5f);
            Assert.True(heli.this_transform.position.y > 20f, "at " + heli.this_transform.position);
            Flight.Throttle(0.5f);
            Vector3 from = heli.this_transform.position;
            // Positive pitch for 1 s tips it forward, and the 1.5 s that follow carry it more than
            // 20 units along +z.
            Flight.Sticks.SetInput(InputId.Pitch, 0.5f);
            EngineLoop.RunFor(1f);
            Flight.Sticks.SetInput(InputId.Pitch, 0f);
            EngineLoop.RunFor(1.5f);
            Assert.True(heli.this_transform.position.z > from.z + 20f, "at " + heli.this_transform.position);
            float heading = heli.this_transform.eulerAngles.y;
            Flight.Sticks.SetInput(InputId.Yaw, 0.5f);
            EngineLoop.RunFor(1f);
            Flight.Sticks.SetInput(InputId.Yaw, 0f);
            // A signed turn between 20° and 180° from the earlier heading counts as yawing to the
            // positive side.
            Assert.InRange(Mathf.DeltaAngle(heading, heli.this_transform.eulerAngles.y), 20f, 180f);
        }

        [Fact]
        public void AHardLandingOnTheHelipadIsRepairedThereAndItsChargingPadRechargesTheBattery()
        {
            // Arcade physics here, unlike the realistic flight test above.
            VehicleController heli = FromMenu(GameCatalogue.Heli, false);
            Flight.ArmAndThrottle(0.9f);
            Assert.True(EngineLoop.RunUntil(() => heli.this_transform.position.y > 40f, 600));
            Assert.True(heli.battery.charge < heli.battery.capacity);
            // Cutting the throttle at height drops the helicopter onto the pad hard enough to
            // damage it without destroying it.
            Flight.Throttle(0f);
            Assert.True(EngineLoop.RunUntil(() => heli.actualHealth < heli.maxHealth, 600), "at " + heli.this_transform.position);
            Assert.True(heli.active);
            // The bump shows the hit effect at the contact.
            Assert.True(heli.generalHitEffect.hitEffect.activeSelf && heli.generalHitEffect.hitEffectParticles.particleCount > 0);
            // The fall must land within 15 units of the helipad home, so the pad can charge and
            // repair it.
            Assert.True((heli.spawnTransform.position - Home(GameSceneBuilder.Helipad)).magnitude < 15f, "at " + heli.this_transform.position);

            // The pad is expected to fill the battery first; health must then rise over a second
            // and reach full before the limit.
            Assert.True(EngineLoop.RunUntil(() => heli.battery.charge == heli.battery.capacity, 60));
            float damaged = heli.actualHealth;
            EngineLoop.RunFor(1f);
            Assert.True(heli.actualHealth > damaged);
            Assert.True(EngineLoop.RunUntil(() => heli.actualHealth == heli.maxHealth, 1800));
            // A GUI sound source holding the "Repair" clip exists only once that sound has played.
            Assert.NotNull(Rig.GuiSound("Repair"));
        }

        [Fact]
        public void ThePlaneTakesOffFromTheRunwayAndLandsBackOnItsWheels()
        {
            VehicleController plane = FromMenu(GameCatalogue.Vehicle, true);
            WheelCollider[] wheels = plane.GetComponentsInChildren<WheelCollider>();
            bool? atHome = null;
            // Records the last at-home state the plane reports, so lift-off and the return can be
            // checked.
            plane.onVehicleAtHome += st => atHome = st;
            Assert.True((plane.spawnTransform.position - Home(GameSceneBuilder.StartHome)).magnitude < 0.1f, "at " + plane.this_transform.position);
            Assert.True(wheels.All(w => w.isGrounded));

            Flight.ArmAndThrottle(1f);
            Assert.True(EngineLoop.RunUntil(() => plane.thisRigidbodyVelocityMagnitude > 130f, 600));
            // At 130 speed it must still roll on its wheels, with its height between 1.9 and 3.
            Assert.InRange(plane.this_transform.position.y, 1.9f, 3f);
            Flight.Sticks.SetInput(InputId.Pitch, -0.3f);
            EngineLoop.RunFor(0.5f);
            Flight.Sticks.SetInput(InputId.Pitch, -0.1f);
            // The plane counts as airborne once it reports leaving home, and then no wheel may
            // touch the ground.
            Assert.True(EngineLoop.RunUntil(() => atHome == false, 300), "at " + plane.this_transform.position);
            Assert.False(wheels.Any(w => w.isGrounded));

            Flight.Sticks.SetInput(InputId.Pitch, 0f);
            // Sticks neutral and throttle idle, so the plane glides back down to the runway.
            Flight.Throttle(0f);
            // The HUD's gear button (the gear channel, CH5) retracts the gear (its wheels go once it is
            // up) and lowers it again; the trainer has no CH6 button.
            FGUIButton[] channels = GameController.sceneGUIController.channelButtons;
            Assert.Equal("Gear", channels[0].label.Text);
            Assert.False(channels[1].gameObject.activeSelf);
            Click(channels[0].GetComponent<dfButton>());
            // The wheels are disabled once the gear is up; clicking again enables them within half
            // a second.
            Assert.True(EngineLoop.RunUntil(() => wheels.All(w => !w.enabled), 120));
            Click(channels[0].GetComponent<dfButton>());
            EngineLoop.RunFor(0.5f);
            Assert.True(wheels.All(w => w.enabled));
            Assert.True(EngineLoop.RunUntil(() => plane.thisRigidbodyVelocityMagnitude < 0.5f, 900), "at " + plane.this_transform.position);
            // Stopped, the plane must report being back at home, active and on its wheels at its
            // starting height range.
            Assert.True(atHome, "at " + plane.this_transform.position);
            Assert.True(plane.active);
            Assert.InRange(plane.this_transform.position.y, 1.9f, 3f);
        }
    }
}
