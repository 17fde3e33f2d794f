/*
 * Grasshopper component that posts the supplied units as a ShrinkWrapRequest message to an HTTP
 * endpoint and outputs the geometry the endpoint returns. The request runs synchronously inside
 * the solution, so the canvas waits for the reply. If the request fails, or the body gives null
 * from CommonObject.FromJSON, the solution ends with a warning and no output.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;

namespace CollabFabGH
{
    public class ShrinkWrapCall : GH_Component
    {
        public ShrinkWrapCall() : base("CuroboCall", "CBC", "Calling the Curobo server to compute robot motion", "CollabFab", "Server") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("URL", "URL", "URL of the Curobo server", GH_ParamAccess.item, "http://localhost:5000/shrink-wrap");
            pManager.AddGenericParameter("Unit", "U", "Unit containing the stick pose", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "ShrinkWrap Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string url = "";
            List<Unit> units = new List<Unit>();

            // Both inputs are required. If either supplies no data, the solution ends before any
            // request is made and the output stays empty.
            if(!DA.GetData(0, ref url))
                return;
            if(!DA.GetDataList(1, units))
                return;

            var msg = new Message
            {
                Type = MessageType.ShrinkWrapRequest,
                Units = units
            };

            var options = new RestClientOptions(url);
            using var client = new RestClient(options);
            var request = new RestRequest();
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(msg.ToJson());
            // ExecutePost blocks until the server answers or the request fails. The using
            // declaration disposes the client when the method returns.
            var response = client.ExecutePost(request);

            if (!response.IsSuccessful)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to connect to Curobo server");
                return;
            }
            else
            {
                // A null body is turned into an empty string before parsing. Whatever object
                // FromJSON returns is then set on the Mesh output as it is.
                var mesh = Rhino.Runtime.CommonObject.FromJSON(response.Content ?? "");
                if(mesh is null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid response from Curobo server");
                    return;
                }

                DA.SetData(0, mesh);
            }



        }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("6fe61cd7-763b-40b8-8a6c-6b0809caf0b5");
    }


}
