/*
 * Carries a gripper command (finger distance, the int key of the target robot and an optional
 * approach value) and turns it into JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace CollabFab
{
    public class GripperAction
    {
        [JsonProperty("finger_distance")]
        public required double FingerDistance { get; set; }

        [JsonProperty("robot_key")]
        public required int RobotKey {get; set;}

        [JsonProperty("approach")]
        public double? Approach { get; set; } = 0;

        /// <summary>
        /// SetsRequiredMembers lets callers use this constructor without also setting the required
        /// properties in an object initializer.
        /// </summary>
        [SetsRequiredMembers]
        public GripperAction(
            double FingerDistance,
            int RobotKey,
            double Approach = 0)
        {

            this.FingerDistance = FingerDistance;
            this.RobotKey = RobotKey;
            this.Approach = Approach;
        }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
