/*
 * Grasshopper component that sends a cut-down preview of the supplied units to the server over the
 * connector's WebSocket while its Send input is true. It first applies a 200 ms throttle against
 * lastSolveTime. It then wraps the units in a PreviewUnits message, serializes it with
 * Message.ToJson and parses the text back into a JObject. It strips each unit down to pose,
 * dimensions, color, designer and guid, and sends only the message type and those trimmed units.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CollabFabGH
{
    public class SendPreview : GH_Component
    {
        /// <summary>
        /// Time of the last solution that passed the throttle. It starts at construction, so
        /// solutions in the first 200 ms after the component is created are also deferred.
        /// </summary>
        private DateTimeOffset lastSolveTime = DateTimeOffset.Now;
        public SendPreview() : base("SendPreview", "SPV", "Description", "CollabFab", "Server") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector", "C", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send preview to server", GH_ParamAccess.item);
            pManager.AddGenericParameter("Unit", "U", "Unit instance", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var timeNow = DateTimeOffset.Now;
            // Throttle: solutions arriving within 200 ms of the last accepted one send nothing, so
            // a dragged slider does not flood the socket.
            if ((timeNow - lastSolveTime).TotalMilliseconds < 200)
            {
                // Solved again once the 200 ms have passed, so the last change is still sent.
                OnPingDocument()?.ScheduleSolution(200 - (int)(timeNow - lastSolveTime).TotalMilliseconds, doc => ExpireSolution(false));
                return;
            }

            // Only accepted solutions update this field, so a burst of skipped ones keeps
            // measuring from the last accepted solution instead of pushing the window forward.
            lastSolveTime = timeNow;

            
            WebSocketClientGH client = null;
            bool send = false;
            List<Unit> units = new List<Unit>();

            DA.GetData(0, ref client);
            DA.GetData(1, ref send);
            DA.GetDataList(2, units);


            // Nothing is built or sent when Send is false or no connector is wired, but the
            // throttle timestamp has already been advanced.
            if (!send || client == null)
                return;

            var msg = new Message
            {
                Type = MessageType.PreviewUnits,
                Units = units
            };

            var msgJson = msg.ToJson();
            var json = JObject.Parse(msgJson);
            // The cast relies on the serialized message holding the unit list as a JSON array
            // under the lowercase key "units".
            var units_json = (JArray)json["units"];

            var keysToKeep = new List<string> { "pose", "dimensions", "color", "designer", "guid" };
            var keysToRemove = new List<string>();

            foreach (var unit in units_json)
            {
                // Names are collected first and removed afterwards, because removing a JProperty
                // while enumerating Children would change the collection being iterated.
                keysToRemove.Clear();
                foreach (var child in unit.Children<JProperty>())
                {
                    if(!keysToKeep.Contains(child.Name))
                    {
                        keysToRemove.Add(child.Name);
                    }
                }

                foreach (var key in keysToRemove)
                {
                    // unit[key] is the property's value, and removing its Parent drops the whole
                    // name/value pair from the unit object.
                    unit[key].Parent.Remove();
                }
            }

            // Only type and the trimmed units go into the new object, so every other top-level
            // field of the message is left out.
            var newJson = new JObject
            {
                ["type"] = json["type"],
                ["units"] = units_json
            };

            string newRawJson = JsonConvert.SerializeObject(newJson);

            client.WSC.Send(newRawJson);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("8674108c-304e-44b8-b489-f613105f5d10");
    }
}
