/*
 * Runs the built game scene frame by frame and checks what its actors do on their own while the
 * plane flies. Each test plays a flight, then steps the engine loop with RunFor or waits with
 * RunUntil up to a bound and asserts that the wait succeeded. It then inspects transforms and
 * components found by name or by type.
 */
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The scene's actors (all but the AI racers) and its tips in the game scene Start
    /// builds: the guard's perception, the traffic, the tractor, the hangar door, the landing tip.
    /// </summary>
    public class ActorTests : EngineTest
    {
        public ActorTests()
        {
            // xUnit builds a new instance of the class for every test, so this reset runs before
            // each test.
            Flight.FreshProgram();
        }

        [Fact]
        public void TheGuardOnTheTowerHearsAndWatchesThePlaneFlyingPast()
        {
            VehicleController vc = Flight.Play();
            Transform guard = GameObject.Find("Guard").transform;
            FSoundListener ears = guard.GetComponent<FSoundListener>();
            VisionAwareness eyes = guard.GetComponent<VisionAwareness>();
            EngineLoop.RunFor(0.5f);
            // The guard has no target while the plane stands unarmed, so the later sighting comes
            // only from the flight.
            Assert.Null(eyes.target);

            Flight.ArmAndThrottle(1f);
            Assert.True(EngineLoop.RunUntil(() => eyes.target != null, 900));
            Assert.Same(vc.this_transform, eyes.target.tgtTr);
            Assert.True(EngineLoop.RunUntil(() => ears.actualDominantEmitter.actualVolume > 0f, 300));
            Assert.Same(vc.engines[0].soundEmitter, ears.actualDominantEmitter.emitter);
            // The guard has turned toward the plane, to within 2 degrees of the line from the
            // guard to it.
            Assert.True(Vector3.Angle(guard.forward, vc.this_transform.position - guard.position) < 2f);

            // The guard loses the target again only once the plane has flown past the tower along
            // z.
            Assert.True(EngineLoop.RunUntil(() => eyes.target == null, 900));
            Assert.True(vc.this_transform.position.z > guard.position.z);
        }

        [Fact]
        public void VansDriveTheLaneTheTractorWorksAndTheRoundClosesTheHangarDoor()
        {
            FScenarioDoor door = null;
            // The callback runs during Play, when the door must still be open; once Play returns,
            // the round has closed it.
            Flight.Play(() =>
            {
                door = Object.FindObjectOfType<FScenarioDoor>();
                Assert.Equal(door.openedPosition, door.transform.position);
            });
            Assert.Equal(door.closedPosition, door.transform.position);

            Transform tractor = GameObject.Find("Tractor").transform;
            Vector3 field = tractor.position;
            FScenarioCarLaneHandler lane = Object.FindObjectOfType<FScenarioCarLaneHandler>();
            FMoverKinematic van = null;
            // The van is assigned inside the condition, so the wait both finds the first van
            // spawned under the lane and keeps it.
            Assert.True(EngineLoop.RunUntil(() => (van = lane.GetComponentInChildren<FMoverKinematic>()) != null, 600));
            Vector3 start = van.transform.position;
            EngineLoop.RunFor(2f);
            // More than 100 units along z in 2 seconds means faster than 50 units a second.
            Assert.True(van.transform.position.z - start.z > 100f, "van at " + van.transform.position);
            // The van stays on the road's x, compared to one decimal place.
            Assert.Equal(GameSceneBuilder.RoadX, van.transform.position.x, 1);
            // Near the lane's end the van drives on to it and leaves the scene.
            van.transform.position = lane.waypoints[1].position - new Vector3(0f, 0f, 100f);
            // This relies on a destroyed object comparing equal to null, as Unity objects do.
            Assert.True(EngineLoop.RunUntil(() => van == null, 300));
            // The tractor has moved more than 20 units from where it stood, over the same frames.
            Assert.True((tractor.position - field).magnitude > 20f, "tractor at " + tractor.position);
        }

        [Fact]
        public void FlyingIntoTheHangarApproachShowsTheLandingTipForFiveSeconds()
        {
            VehicleController vc = Flight.Play();
            GameObject tip = FGUITipController.GetTip(GameSceneBuilder.LandingTip).tips[0].objects[0];
            Assert.False(tip.activeSelf);

            HudTests.FlyTo(vc, GameObject.Find("HangarApproach").transform.position);
            EngineLoop.RunFor(0.5f);
            // The tip must be both active and visible through its label, not only active.
            Assert.True(tip.activeSelf && tip.GetComponent<dfLabel>().IsVisible);
            // Five more seconds after it appeared, the tip is hidden again.
            EngineLoop.RunFor(5f);
            Assert.False(tip.activeSelf);
        }
    }
}
