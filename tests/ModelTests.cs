/*
 * Tests the model types with no canvas or server: Unit built from a plane or a pose, conversion
 * between planes and seven-number poses, and JSON round trips of Unit, Message and CuroboCall. It
 * also covers the GripperAction payload and TelemetryClientContext's session and revision
 * bookkeeping.
 */
using System.Drawing;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using Xunit;

namespace CollabFab.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The X axis is world Y and the Y axis (-0.6, 0, 0.8) has unit length, so the normal is
        /// (0.8, 0, 0.6). Both rotation and translation are non-trivial.
        /// </summary>
        private static readonly Plane Tilted = new Plane(new Point3d(10, 20, 30), new Vector3d(0, 1, 0), new Vector3d(-0.6, 0, 0.8));

        /// <summary>
        /// Planes are compared within 1e-9 because a round trip through a quaternion adds
        /// floating-point error. The Z axis follows from X and Y.
        /// </summary>
        private static void SamePlane(Plane expected, Plane actual)
        {
            Assert.True(expected.Origin.DistanceTo(actual.Origin) < 1e-9);
            Assert.True((expected.XAxis - actual.XAxis).Length < 1e-9);
            Assert.True((expected.YAxis - actual.YAxis).Length < 1e-9);
        }

        [Fact]
        public void UnitFromPlaneDerivesPoseBoxAndMesh()
        {
            var unit = new Unit("Ann", [4, 2, 6], Tilted, Color.Red);

            Assert.Equal(7, unit.Pose.Count());
            SamePlane(Tilted, Unit.PoseToPlane(unit.Pose).Value);
            // The collision box centre is the plane origin and its half sizes are half the
            // dimensions: [4, 2, 6] gives [2, 1, 3]. Its quat is the pose's last four numbers.
            Assert.Equal(new double[] { 10, 20, 30 }, unit.CollisionBox["center"]);
            Assert.Equal(new double[] { 2, 1, 3 }, unit.CollisionBox["half"]);
            Assert.Equal(unit.Pose.Skip(3), unit.CollisionBox["quat"]);
            Assert.Equal(8, unit.Mesh.Vertices.Count);
            Assert.Equal(6, unit.Mesh.Faces.Count);
            // Vertex 0 lies at -width/2, -depth/2, -height/2 in the unit's plane.
            Assert.True(unit.Mesh.Vertices[0].DistanceTo(Tilted.PointAt(-2, -1, -3)) < 1e-9);
        }

        [Fact]
        public void UnitFromPoseTakesThePoseAsCanonical()
        {
            // The quaternion (√½, 0, 0, √½), scalar first, is a quarter turn about Z. The plane
            // therefore has X along world Y.
            double[] pose = [1, 2, 3, 0.7071067811865476, 0, 0, 0.7071067811865476];
            var unit = new Unit("Ann", [1, 1, 1], pose, Color.Blue);

            Assert.Equal(pose, unit.Pose);
            Assert.Equal(InstanceType.Unset, unit.InstanceType);
            SamePlane(new Plane(new Point3d(1, 2, 3), Vector3d.YAxis, -Vector3d.XAxis), unit.Plane.Value);
            // A three-number pose makes the constructor throw IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => new Unit("Ann", [1, 1, 1], new double[] { 1, 2, 3 }, Color.Blue));
        }

        [Fact]
        public void PlaneAndPoseConvertBothWaysAndScaleOnlyTheOrigin()
        {
            // A scale of 1000 multiplies only the position: (10, 20, 30) becomes (10000, 20000,
            // 30000). The quaternion and Tilted itself are unchanged.
            var pose = Unit.PlaneToPose(Tilted, 1000);

            Assert.Equal(new double[] { 10000, 20000, 30000 }, pose.Take(3));
            Assert.Equal(Unit.PlaneToPose(Tilted).Skip(3), pose.Skip(3));
            SamePlane(Tilted, Unit.PoseToPlane(Unit.PlaneToPose(Tilted)).Value);
            Assert.Equal(new Point3d(10, 20, 30), Tilted.Origin);
        }

        [Fact]
        public void UnitJsonRoundTripsAndRecordsSuppliedFields()
        {
            var unit = new Unit("Ann", [4, 2, 6], Tilted, Color.FromArgb(120, 1, 2, 3)) { Tags = ["a"] };

            var back = Unit.FromJson(unit.ToJson());

            Assert.Equal(unit.Guid, back.Guid);
            // The alpha of 120 survives the round trip along with the RGB values.
            Assert.Equal(unit.Color, back.Color);
            Assert.Equal(unit.Pose, back.Pose);
            Assert.Equal(["a"], back.Tags);
            // Plane is not read back from JSON. SuppliedProperties holds the JSON keys as written,
            // such as "Created_Date", and has no "plane".
            Assert.Null(back.Plane);
            Assert.Contains("Created_Date", back.SuppliedProperties);
            Assert.DoesNotContain("plane", back.SuppliedProperties);

            var partial = Unit.FromJson("{\"guid\":\"" + unit.Guid + "\",\"designer\":\"Bo\"}");
            // JSON with only two keys records just those two, and the descending order puts "guid"
            // first. Pose stays null.
            Assert.Equal(["guid", "designer"], partial.SuppliedProperties.OrderByDescending(p => p));
            Assert.Null(partial.Pose);
        }

        [Fact]
        public void SyncDerivedGeometryRestoresPlaneAndMeshFromThePose()
        {
            var received = Unit.FromJson(new Unit("Ann", [4, 2, 6], Tilted, Color.Red).ToJson());

            // A received unit has no plane until it is rebuilt here from its pose, together with
            // the mesh.
            received.SyncDerivedGeometry(poseIsCanonical: true);

            SamePlane(Tilted, received.Plane.Value);
            Assert.Equal(8, received.Mesh.Vertices.Count);
        }

        [Fact]
        public void MessageTravelsWithAFlatInputUpdatePoseAndTelemetry()
        {
            var context = new TelemetryClientContext(TelemetrySource.Grasshopper);
            var metadata = context.CreateMetadata("p1", objectId: Guid.NewGuid(), revision: 3);
            var message = new Message
            {
                Type = MessageType.InputUpdate,
                InputUpdate = Tilted,
                PlaneNickname = "Target",
                Telemetry = metadata,
                TelemetryEvents = [context.CreateEvent(TelemetryEventType.DesignCommitted, metadata)],
            };

            var json = message.ToJson();
            var back = Message.FromJson(json);

            // InputUpdate is written as the number 11. The plane is flattened into a seven-number
            // input_update array.
            Assert.Equal(11, (int)JObject.Parse(json)["type"]);
            Assert.Equal(7, ((JArray)JObject.Parse(json)["input_update"]).Count);
            SamePlane(Tilted, back.InputUpdate.Value);
            Assert.Equal("Target", back.PlaneNickname);
            Assert.Equal(metadata.ObjectId, back.Telemetry.ObjectId);
            Assert.Equal(3, back.Telemetry.Revision);
            // The telemetry event type is written in dotted lowercase form.
            Assert.Equal("design.committed", back.TelemetryEvents.Single().EventType);
            // An empty string gives a null Message rather than an exception.
            Assert.Null(Message.FromJson(""));
        }

        [Fact]
        public void CuroboCallRequestAndResponseRoundTrip()
        {
            var request = CuroboCall.ComputeRequest([[1, 2, 3, 1, 0, 0, 0]], [0, -1.57], [0, 0, 0, 1, 0, 0, 0], [1, 1, 1], true, 0.001, 1);
            var response = CuroboCall.ComputeResponse([[0.5, -1.57], [0.6, -1.57]], Reachability.Reachable);

            var backRequest = CuroboCall.FromJson(request.ToJson());
            var backResponse = CuroboCall.FromJson(response.ToJson(false));

            Assert.Equal(MessageType.CuroboCall, backRequest.MessageType);
            // A request leaves Reachability unset. Only the response carries it.
            Assert.Equal(Reachability.Unset, backRequest.Reachability);
            Assert.Equal([1, 2, 3, 1, 0, 0, 0], backRequest.Targets.Single());
            Assert.Equal(0.001, backRequest.CuroboScale);
            Assert.Equal(MessageType.CuroboResponse, backResponse.MessageType);
            Assert.Equal(Reachability.Reachable, backResponse.Reachability);
            // Start here equals the first row of the robot motion.
            Assert.Equal([0.5, -1.57], backResponse.Start);
            Assert.Equal(2, backResponse.RobotMotion.Count);
            // An empty motion gives a null Start.
            Assert.Null(CuroboCall.ComputeResponse([], Reachability.Unreachable).Start);
            Assert.Null(CuroboCall.FromJson(null));
        }

        [Fact]
        public void GripperActionTravelsInsideTheMessageAndAlone()
        {
            var action = new GripperAction(30, 2, 5);

            var alone = JObject.Parse(action.ToJson());
            var inMessage = JObject.Parse(new Message { Type = MessageType.Gripper, GripperAction = action }.ToJson())["gripper_state"];

            // The gripper fields serialize the same way on their own and under the message's
            // gripper_state key.
            Assert.True(JToken.DeepEquals(inMessage, alone));
            Assert.Equal(30, (double)alone["finger_distance"]);
            Assert.Equal(2, (int)alone["robot_key"]);
            Assert.Equal(5, (double)alone["approach"]);
        }

        [Fact]
        public void TelemetryContextKeepsSessionAndRevisions()
        {
            var session = Guid.NewGuid();
            // The session id is read from this environment variable at construction. A valid Guid
            // becomes the session, and an invalid one gives a new random session.
            Environment.SetEnvironmentVariable("COLLABFAB_SESSION_ID", session.ToString());
            var fromEnvironment = new TelemetryClientContext(TelemetrySource.Rhino);
            Environment.SetEnvironmentVariable("COLLABFAB_SESSION_ID", "not a guid");
            var context = new TelemetryClientContext(TelemetrySource.Grasshopper);
            // Setting the variable to null removes it, so later tests are not affected.
            Environment.SetEnvironmentVariable("COLLABFAB_SESSION_ID", null);
            var objectId = Guid.NewGuid();

            Assert.Equal(session, fromEnvironment.SessionId);
            Assert.NotEqual(Guid.Empty, context.SessionId);
            Assert.NotEqual(session, context.SessionId);
            // A session id that is not a Guid is rejected, and the participant stays null.
            Assert.False(context.Configure("bad id", "p9"));
            Assert.Null(context.ParticipantId);
            Assert.True(context.Configure(session.ToString(), "p1"));
            Assert.Equal(session, context.SessionId);
            // Revisions are counted per object. They start at 0, and NextRevision increments the
            // count and returns the new value. Another object starts again at 1.
            Assert.Equal(0, context.CurrentRevision(objectId));
            Assert.Equal(1, context.NextRevision(objectId));
            Assert.Equal(2, context.NextRevision(objectId));
            Assert.Equal(2, context.CurrentRevision(objectId));
            Assert.Equal(1, context.NextRevision(Guid.NewGuid()));
            // A blank participant is accepted but keeps the previous "p1".
            Assert.True(context.Configure(session.ToString(), " "));
            Assert.Equal("p1", context.ParticipantId);

            // A null participant falls back to the context's "p1". The Grasshopper source is
            // written as "gh".
            var metadata = context.CreateMetadata(null, Guid.NewGuid(), objectId, 2, "drag");
            var evt = context.CreateEvent(TelemetryEventType.RobotFailed, metadata, "r1", 12.5, false, "E1", "boom", new JObject { ["k"] = 1 });

            Assert.Equal("p1", metadata.ParticipantId);
            Assert.Equal("gh", metadata.Source);
            Assert.Equal(context.ClientId, metadata.ClientId);
            // The event copies the metadata's correlation id, the session and the revision.
            Assert.Equal(metadata.CorrelationId, evt.CorrelationId);
            Assert.Equal("robot.failed", evt.EventType);
            Assert.Equal(session, evt.SessionId);
            Assert.Equal(2, evt.Revision);
            Assert.False(evt.Success);
            Assert.Equal(1, (int)evt.Data["k"]);
        }
    }
}
