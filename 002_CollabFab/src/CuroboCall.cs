/*
 * Defines one JSON message shape that carries both a motion request and its result, serialized
 * with Newtonsoft.Json under snake_case keys. ComputeRequest fills the inputs (targets, start,
 * unit pose, dimensions, scales) and tags the message CuroboCall. ComputeResponse fills the
 * trajectory and reachability and tags it CuroboResponse. FromJson and ToJson convert between
 * object and text. Properties a factory leaves unset stay null; the last group is dropped from the
 * JSON when null, while the earlier ones are written as explicit nulls.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CollabFab
{
    public class CuroboCall
    {
        [JsonProperty("message_type")]
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Nested sequence: each inner sequence holds the numbers for one target.
        /// </summary>
        [JsonProperty("targets")]
        public IEnumerable<IEnumerable<double>> Targets { get; set; }

        [JsonProperty("start")]
        public IEnumerable<double> Start { get; set; }

        [JsonProperty("unit_pose")]
        public IEnumerable<double> UnitPose { get; set; }

        [JsonProperty("dimensions")]
        public IEnumerable<double> Dimensions { get; set; }

        [JsonProperty("visualize")]
        public bool? Visualize { get; set; }

        [JsonProperty("reachability")]
        public Reachability Reachability { get; set; }

        [JsonProperty("robot_motion")]
        public List<double[]> RobotMotion { get; set; }
        /// <summary>
        /// Neither factory below sets Velocity, Acceleration or Jerk, so they are filled only
        /// through their setters or by deserialization.
        /// </summary>
        [JsonProperty("velocity")]
        public List<double[]> Velocity { get; set; }
        [JsonProperty("acceleration")]
        public List<double[]> Acceleration { get; set; }
        [JsonProperty("jerk")]
        public List<double[]> Jerk { get; set; }

        [JsonProperty("curobo_scale")]
        public double? CuroboScale { get; set; }

        [JsonProperty("visual_scale")]
        public double? VisualScale { get; set; }

        /// <summary>
        /// From here on, null values are omitted from the output instead of being written as null.
        /// </summary>
        [JsonProperty("correlation_id", NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? CorrelationId { get; set; }

        [JsonProperty("object_id", NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? ObjectId { get; set; }

        [JsonProperty("revision", NullValueHandling = NullValueHandling.Ignore)]
        public long? Revision { get; set; }

        [JsonProperty("robot_id", NullValueHandling = NullValueHandling.Ignore)]
        public string RobotId { get; set; }

        [JsonProperty("duration_ms", NullValueHandling = NullValueHandling.Ignore)]
        public double? DurationMs { get; set; }

        [JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Success { get; set; }

        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }

        [JsonProperty("error_message", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        public CuroboCall() { }

        public static CuroboCall FromJson(string json)
        {
            // Null or empty text yields null rather than an exception, so callers must null-check
            // the result.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<CuroboCall>(json);
        }
        public string ToJson(bool indented = true)
        {
            return JsonConvert.SerializeObject(
                this,
                indented ? Formatting.Indented : Formatting.None
            );
        }
        /// <summary>
        /// Reachability starts as Unset and RobotMotion as null because nothing has been computed
        /// yet.
        /// </summary>
        public static CuroboCall ComputeRequest(
            IEnumerable<IEnumerable<double>> targets,
            IEnumerable<double> start,
            IEnumerable<double> unitPose,
            IEnumerable<double> dimensions,
            bool visualize,
            double curoboScale,
            double visualScale)
        {
            return new CuroboCall
            {
                MessageType = MessageType.CuroboCall,
                Targets = targets,
                Start = start,
                UnitPose = unitPose,
                Dimensions = dimensions,
                Visualize = visualize,
                CuroboScale = curoboScale,
                VisualScale = visualScale,
                Reachability = Reachability.Unset,
                RobotMotion = null
            };
        }

        /// <summary>
        /// robotMotion must not be null, since its Count is read. Dimensions and both scales are
        /// not assigned and stay null.
        /// </summary>
        public static CuroboCall ComputeResponse(
            List<double[]> robotMotion,
            Reachability reachability)
        {
            return new CuroboCall
            {
                MessageType = MessageType.CuroboResponse,
                Targets = null,
                Start = robotMotion.Count > 0 ? robotMotion[0] : null,
                UnitPose = null,
                Visualize = null,
                Reachability = reachability,
                RobotMotion = robotMotion
            };
        }
    }
}
