/*
 * Top-level JSON message that bundles units, an optional plane update, per-robot motion results
 * and current axes keyed by int, a gripper command, and telemetry. The plane update is kept in two
 * linked forms: a Rhino Plane for code and a flat pose array for the wire. Whichever form was set
 * last is the one that counts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Rhino.Geometry;

namespace CollabFab
{
    public class Message
    {
        /// <summary>
        /// Backing fields for the two forms. The Plane cache may be null while the pose array is
        /// set, as after deserialization.
        /// </summary>
        private Plane? _inputUpdate;
        private double[] _inputUpdatePose;

        [JsonProperty("type")]
        public MessageType Type { get; set; }

        [JsonProperty("units")]
        public IEnumerable<Unit> Units { get; set; }

        /// <summary>
        /// Optional global plane update. Serialized to the wire as a flat pose array
        /// via the <see cref="InputUpdatePose"/> backing property.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public Plane? InputUpdate
        {
            get
            {
                // Prefers the cached plane. Otherwise it rebuilds a plane from the pose array on
                // every read, without caching it.
                if (_inputUpdate.HasValue)
                {
                    return _inputUpdate;
                }

                if (_inputUpdatePose != null)
                {
                    return Unit.PoseToPlane(_inputUpdatePose);
                }

                return null;
            }
            set
            {
                _inputUpdate = value;
                // Converts at once so serialization, which reads only the pose array, sees the
                // update. Assigning null clears both forms.
                _inputUpdatePose = value.HasValue ? Unit.PlaneToPose(value.Value) : null;
            }
        }

        [JsonProperty("input_update")]
        public double[] InputUpdatePose
        {
            get { return _inputUpdatePose; }
            set
            {
                _inputUpdatePose = value;
                // Drops the cached plane so the getter rebuilds from the new array instead of
                // returning a stale plane.
                _inputUpdate = null;
            }
        }

        [JsonProperty("plane_nickname")]
        public string PlaneNickname { get; set; }

        [JsonProperty("robot_motion")]
        public Dictionary<int, CuroboCall> RobotMotion { get; set; }

        [JsonProperty("gripper_state")]
        public GripperAction GripperAction { get; set; }

        [JsonProperty("robot_current_axes")]
        public Dictionary<int, List<double>> RobotCurrentAxes { get; set; }

        [JsonProperty("telemetry")]
        public TelemetryMetadata Telemetry { get; set; }

        [JsonProperty("telemetry_events")]
        public IEnumerable<TelemetryEvent> TelemetryEvents { get; set; }

        public Message() { }

        public static Message FromJson(string json)
        {
            // Uses JsonSettings so date-looking strings, for instance inside telemetry data
            // tokens, stay strings instead of becoming DateTime values.
            return string.IsNullOrEmpty(json)
                ? null
                : JsonConvert.DeserializeObject<Message>(json, JsonSettings);
        }

        public string ToJson(bool indented = true)
        {
            return JsonConvert.SerializeObject(
                this,
                indented ? Formatting.Indented : Formatting.None
            );
        }

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        };
    }
}
