/*
 * Keeps one WebSocket connection to a server and mirrors the server's state locally: units keyed
 * by Guid, design previews keyed by designer, and robot motions and current axes keyed by an
 * integer tag. SolveInstance reads the URL, Connect, WSS and AcceptRemoteRobot inputs. It then
 * either renews the socket and connects, or closes it and clears all mirrored state, and it
 * outputs the component itself for downstream readers. Each incoming message is applied by
 * HandleIncomingMessage, and then dependent components are expired. An unexpected close while
 * Connect is true starts a background retry loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using CollabFab;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using WebSocketSharp;
using Rhino;
using System.Threading;
using System.Threading.Tasks;

namespace CollabFabGH
{
    public class WebSocketClientGH : GH_Component
    {
        /// <summary>
        /// Replaced by ReplaceSocket when it is closed or the URL changes; each new instance needs
        /// its handlers attached again, which handlersAttached tracks.
        /// </summary>
        public WebSocket WSC;
        /// <summary>
        /// Units mirrored from the server. GetAllUnits rebuilds it, and it is cleared on disconnect
        /// and on the first open after a connect.
        /// </summary>
        public Dictionary<Guid, Unit> UnitList;
        /// <summary>
        /// Latest CuroboCall per robot tag, overwritten tag by tag by CuroboSimBroadcast messages
        /// and reset on disconnect.
        /// </summary>
        public Dictionary<int, CuroboCall> RobotMotion { get; set; } = new Dictionary<int, CuroboCall>();
        public Dictionary<int, List<double>> RobotCurrentAxes { get; set; } = new Dictionary<int, List<double>>();
        /// <summary>
        /// One previewed unit per designer name, so a newer preview replaces the older one; it is
        /// reset on every connect attempt and on disconnect.
        /// </summary>
        public Dictionary<string, Unit> designPreviews;
        private string url = "ws://localhost:8888";
        /// <summary>
        /// Set true only by Ws_OnOpen. It is cleared on close, disconnect or URL change, and it
        /// gates both the Connect call in SolveInstance and the retry loop.
        /// </summary>
        private bool isConnected = false;
        private GH_Document canvasDoc;
        /// <summary>
        /// Makes Ws_OnOpen send the GetAllUnits request only on the first open after a user connect
        /// or URL change, not after automatic reconnects.
        /// </summary>
        private bool firstConnect;
        private bool wss = false;
        /// <summary>
        /// When true, CuroboSimBroadcast messages overwrite _lastAxes on matching
        /// CuroboCallComponentAsync components; it is read from input 3 on each solve.
        /// </summary>
        public bool AcceptRemoteRobot = false;
        /// <summary>
        /// True while the Connect input is true; Ws_OnClose retries only in that state.
        /// </summary>
        private bool userConnectRequested;
        private bool handlersAttached;

        /// <summary>
        /// Guid.Empty means no unit is selected; ExpireHighlightComponent then stops after expiring
        /// the highlight component.
        /// </summary>
        public Guid SelectedUnitGuid;
        /// <summary>
        /// Source for the single running retry loop, or null when none is pending.
        /// </summary>
        private CancellationTokenSource reconnectCts;

        /// <summary>
        /// The canvas document may not exist yet during construction; Ws_OnMessage looks it up
        /// again later when it is still null.
        /// </summary>
        public WebSocketClientGH()
          : base("Connector", "C", "Description", "CollabFab", "Server")
        {
            this.firstConnect = true;
            userConnectRequested = false;
            handlersAttached = false;
            this.UnitList = new Dictionary<Guid, Unit>();
            var canvas = Grasshopper.Instances.ActiveCanvas;
            this.designPreviews = new Dictionary<string, Unit>();
            if (canvas != null && canvas.Document != null)
                this.canvasDoc = canvas.Document;
            // If the default URL cannot be used, the failure is only logged and WSC stays null;
            // EnsureSocket then creates a socket on the first connect.
            try
            {
                WSC = new WebSocket(url);
            }
            catch
            {
                RhinoApp.WriteLine("Connection to url: " + url + " was unsuccessful!");
            }


        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("URL", "URL", "WebSocket server URL", GH_ParamAccess.item, "ws://localhost:8888");
            pManager.AddBooleanParameter("Connect", "Connect", "Connect to the WebSocket server", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("WSS", "WSS", "Is the WebSocket server using WSS (secure WebSocket)", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("AcceptRemoteRobot", "ARR", "Accept remote robot pose reset", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("WSC", "WSC", "WebSocket client instance", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Defaults are restored before GetData so that an input yielding no data does not keep
            // the previous solve's value.
            url = "ws://localhost:8888";
            bool connect = false;
            wss = false;
            DA.GetData(0, ref url);
            DA.GetData(1, ref connect);
            DA.GetData(2, ref wss);
            DA.GetData(3, ref AcceptRemoteRobot);
            // A solve with Connect true cancels any pending retry and renews the socket if it is
            // closed or the URL changed. It calls Connect only while Ws_OnOpen has not yet
            // reported a connection, so repeated solves do not reconnect.
            if (connect)
            {
                userConnectRequested = true;
                CancelReconnect();
                EnsureSocket(ShouldRenewSocket());
                if (!isConnected)
                {
                    WSC.Connect();
                    this.designPreviews = new Dictionary<string, Unit>();
                }
            }
            else if (!connect)
            {
                // userConnectRequested is cleared before Close, so Ws_OnClose does not start a
                // retry. firstConnect is reset so the next open requests all units again.
                userConnectRequested = false;
                CancelReconnect();
                if (WSC != null && WSC.IsAlive)
                    WSC.Close();
                this.firstConnect = true;
                this.isConnected = false;
                this.designPreviews = new Dictionary<string, Unit>();
                // Reset  dictionary
                this.RobotMotion = new Dictionary<int, CuroboCall>();
                this.RobotCurrentAxes = new Dictionary<int, List<double>>();
                UnitList = new Dictionary<Guid, Unit>();
            }
            // The component itself is the output; downstream components read WSC and the public
            // dictionaries from it.
            DA.SetData(0, this);
        }

        private bool ShouldRenewSocket()
        {
            // A socket in the Closed state is discarded rather than reused for Connect.
            return WSC != null && WSC.ReadyState == WebSocketState.Closed;
        }

        /// <summary>
        /// Makes WSC match url, applies the SSL settings when wss is set, and attaches the three
        /// handlers exactly once per socket. A URL change also resets isConnected and firstConnect,
        /// so the new server gets a Connect call and a GetAllUnits request; a forced renewal leaves
        /// both flags as they are.
        /// </summary>
        private void EnsureSocket(bool forceNew = false)
        {
            if (WSC == null || forceNew)
            {
                ReplaceSocket();
            }
            else if (WSC.Url != new Uri(url))
            {
                ReplaceSocket();
                isConnected = false;
                firstConnect = true;
            }

            if (wss)
            {
                // Restricts the secure handshake to TLS 1.2.
                WSC.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                WSC.SslConfiguration.ServerCertificateValidationCallback =
                    (sender, cert, chain, errors) => errors == SslPolicyErrors.None; // Accept only valid certs
            }

            if (!handlersAttached)
            {
                WSC.OnOpen += Ws_OnOpen;
                WSC.OnMessage += Ws_OnMessage;
                WSC.OnClose += Ws_OnClose;
                handlersAttached = true;
            }
        }

        /// <summary>
        /// Handlers are removed before the old socket is closed, so its close event never reaches
        /// Ws_OnClose and cannot start a retry; cleanup errors are only logged. Clearing
        /// handlersAttached makes EnsureSocket wire up the new instance.
        /// </summary>
        private void ReplaceSocket()
        {
            try
            {
                if (WSC != null)
                {
                    WSC.OnOpen -= Ws_OnOpen;
                    WSC.OnMessage -= Ws_OnMessage;
                    WSC.OnClose -= Ws_OnClose;
                    if (WSC.IsAlive)
                        WSC.Close();
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Socket cleanup error: {ex.Message}");
            }

            WSC = new WebSocket(url);
            handlersAttached = false;
        }


        /// <summary>
        /// Every close marks the component disconnected, but a retry starts only while the user
        /// still has Connect set to true.
        /// </summary>
        private void Ws_OnClose(object sender, CloseEventArgs e)
        {
            RhinoApp.WriteLine("WebSocket closed: " + e.Reason);
            this.isConnected = false;
            if (userConnectRequested)
            {
                StartReconnectLoop();
            }
        }

        /// <summary>
        /// Starts a reconnection loop in the background.
        /// </summary>
        private void StartReconnectLoop()
        {
            // Cancelling first keeps at most one loop per component. The first attempt waits 3 s,
            // and a cancel during that wait ends the task before any attempt.
            CancelReconnect();
            reconnectCts = new CancellationTokenSource();
            var token = reconnectCts.Token;

            Task.Run(async () =>
            {
                await Task.Delay(3000, token);
                TryReconnect(token);
            }, token);
        }

        /// <summary>
        /// Cancel any ongoing reconnection loop.
        /// </summary>
        private void CancelReconnect()
        {
            if (reconnectCts != null)
            {
                // The loop holds its own copy of the token, so it still sees the cancel after the
                // source is disposed.
                reconnectCts.Cancel();
                reconnectCts.Dispose();
                reconnectCts = null;
            }
        }

        /// <summary>
        /// Attempts to reconnect with a fixed delay between attempts.
        /// </summary>
        private void TryReconnect(CancellationToken token)
        {
            int delay = 2000; // start 2s
            // Makes up to 10 attempts, stopping early once Ws_OnOpen sets isConnected. Each
            // attempt polls IsAlive 20 times at 100 ms (about 2 s) and then sleeps 2 s, so a run
            // where every attempt fails takes roughly 3 s + 10 × 4 s = 43 s, plus the time Connect
            // itself takes.
            for (int attempt = 1; attempt <= 10 && !isConnected; attempt++)
            {
                if (token.IsCancellationRequested) return;

                try
                {
                    RhinoApp.WriteLine($"Reconnecting attempt {attempt}...");
                    // forceNew gives every attempt a fresh socket. isConnected and firstConnect
                    // are untouched, so a successful reconnect keeps UnitList and does not request
                    // all units again.
                    EnsureSocket(forceNew: true);

                    WSC.Connect(); // may throw quickly if failing

                    // Wait until alive or canceled
                    for (int i = 0; i < 20; i++)
                    {
                        if (token.IsCancellationRequested) return;
                        if (WSC.IsAlive)
                        {
                            RhinoApp.WriteLine("Reconnected successfully!");
                            return;
                        }
                        Thread.Sleep(100);
                    }

                    RhinoApp.WriteLine("Reconnect attempt failed.");
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine($"Reconnect failed: {ex.Message}");
                }

                // Runs after a timed-out or throwing attempt; a successful or cancelled attempt
                // has already returned.
                Thread.Sleep(delay);
            }

            RhinoApp.WriteLine("Failed to reconnect after several attempts.");
        }
        /// <summary>
        /// Parses the JSON text into a Message and applies it to local state. It then schedules a
        /// solution that expires every Assembly, PhysicalRobotAxesExtractor and
        /// RemoteRobotSimExtractor so they re-read this component. If no canvas document can be
        /// found, state is still updated but nothing is expired.
        /// </summary>
        private void Ws_OnMessage(object sender, MessageEventArgs e)
        {
            string message = e.Data;
            var parsedMessage = CollabFab.Message.FromJson(message);

            // update the component
            HandleIncomingMessage(parsedMessage);

            // Check if the canvas document is null and if so, get it from the active canvas
            if (canvasDoc == null)
            {
                var canvas = Grasshopper.Instances.ActiveCanvas;
                if (canvas != null && canvas.Document != null)
                    this.canvasDoc = canvas.Document;
                if (this.canvasDoc == null)
                    return;
            }
            // Scheduling with a 1 ms delay lets expiry happen as part of a document solution
            // instead of from the socket handler directly.
            canvasDoc.ScheduleSolution(1, doc =>
            {
                IEnumerable<IGH_DocumentObject> toSolve = this.canvasDoc.Objects.Where(o => o is Assembly || o is PhysicalRobotAxesExtractor || o is RemoteRobotSimExtractor);
                foreach (var solveable_object in toSolve)
                {
                    solveable_object.ExpireSolution(true);
                }
            });
        }

        /// <summary>
        /// Updates the local dictionaries according to the message Type, and a null message is
        /// ignored. All received units get their derived geometry rebuilt before the switch, so
        /// every stored unit has it.
        /// </summary>
        private void HandleIncomingMessage(CollabFab.Message message)
        {
            if (message == null) return;
            // Plane and Mesh are kept off the wire, so they are derived again from each received pose.
            foreach (var unit in message.Units ?? Enumerable.Empty<Unit>())
                unit.SyncDerivedGeometry(poseIsCanonical: true);

            GH_Document ActiveGHDoc = Grasshopper.Instances.ActiveDocument;
            // Uses the active document, which may differ from canvasDoc if the user has switched
            // documents. With no document open, only this component's own state is updated.
            var objs = ActiveGHDoc?.Objects ?? Enumerable.Empty<IGH_DocumentObject>();

            // update depending on message type
            switch (message.Type)
            {

                //receiving the requested all units
                case MessageType.GetUnit:
                    // Uses Add, so a Guid already in UnitList makes this throw, unlike the
                    // insert-or-replace used by AddUnits and UpdateUnits.
                    if (message.Units != null)
                    {
                        foreach (var unit in message.Units)
                        {
                            this.UnitList.Add(unit.Guid, unit);
                        }
                    }
                    break;
                // received when a new unit was added
                case MessageType.AddUnits:
                    if (message.Units != null)
                    {
                        foreach (var unit in message.Units)
                        {
                            // Insert or replace: a unit already known by Guid is overwritten with
                            // the received copy.
                            if (this.UnitList.ContainsKey(unit.Guid))
                                this.UnitList[unit.Guid] = unit;
                            else
                                this.UnitList.Add(unit.Guid, unit);

                        }

                    }
                    break;
                case MessageType.RemoveUnits:
                    // Unknown Guids are ignored, and known entries are replaced rather than
                    // deleted, so removed units stay in UnitList as the server sent them.
                    if (message.Units != null)
                    {
                        foreach (var unit in message.Units)
                        {
                            if (this.UnitList.ContainsKey(unit.Guid))
                                this.UnitList[unit.Guid] = unit;

                        }
                    }
                    break;
                case MessageType.RestoreUnits:
                    if (message.Units != null)
                    {
                        foreach (var unit in message.Units)
                        {
                            // Removed is cleared on each received unit before it is stored, so the
                            // stored copy is never marked removed, whatever flag the server sent.
                            unit.Removed = false;
                            if (this.UnitList.ContainsKey(unit.Guid))
                            {
                                this.UnitList[unit.Guid] = unit;
                            }
                            else
                                this.UnitList.Add(unit.Guid, unit);

                        }
                    }
                    break;
                case MessageType.GetAllUnits:
                    this.UnitList.Clear();
                    // Replaces the whole dictionary. Unlike the other unit cases there is no null
                    // check: Units must be present and have distinct Guids, or ToDictionary
                    // throws.
                    this.UnitList = message.Units.ToDictionary(u => u.Guid, u => u);
                    break;
                case MessageType.UpdateUnits:
                    if (message.Units != null)
                    {
                        foreach (var unit in message.Units)
                        {
                            if (this.UnitList.ContainsKey(unit.Guid))
                                this.UnitList[unit.Guid] = unit;
                            else
                                this.UnitList.Add(unit.Guid, unit);

                        }
                    }
                    break;
                case MessageType.PreviewUnits:
                    if (message.Units != null)
                    {
                        foreach (var unit in message.Units)
                        {
                            // Keyed by Designer, so when two units from the same designer arrive
                            // in one message, only the later one is kept.
                            if (this.designPreviews.ContainsKey(unit.Designer))
                                this.designPreviews[unit.Designer] = unit;
                            else
                                this.designPreviews.Add(unit.Designer, unit);


                        }
                    }
                    break;
                case MessageType.CuroboSimBroadcast:

                    // Insert or replace per robot tag; tags absent from the message keep their
                    // earlier motion.
                    foreach (var tag in message.RobotMotion.Keys)
                    {
                        if (this.RobotMotion.ContainsKey(tag))
                        {
                            // Update the existing robot path
                            this.RobotMotion[tag] = message.RobotMotion[tag];

                        }
                        else
                        {
                            // Add a new robot path if it doesn't exist
                            this.RobotMotion.Add(tag, message.RobotMotion[tag]);
                        }
                    }

                    if (AcceptRemoteRobot)
                    {
                        // Components are matched by broadcastRobotTag, and Last() needs the
                        // received motion for that tag to contain at least one pose.
                        IEnumerable<IGH_DocumentObject> toSolve = objs.Where(o => o is CuroboCallComponentAsync);

                        foreach (var solveable_object in toSolve)
                        {
                            var curoboComponent = solveable_object as CuroboCallComponentAsync;
                            if (curoboComponent != null)
                            {
                                int broadcastTag = curoboComponent.broadcastRobotTag;
                                if (message.RobotMotion.ContainsKey(broadcastTag))
                                {
                                    var updatedAxes = message.RobotMotion[broadcastTag].RobotMotion.Last();
                                    curoboComponent._lastAxes = updatedAxes;
                                    // reset axes value to be the last value of the received robot motion

                                }
                            }
                        }
                    }
                    break;
                case MessageType.SyncRobotAxes:
                    // Insert or replace per robot tag, so the dictionary always holds the most
                    // recent axes reported for each tag.
                    foreach (var tag in message.RobotCurrentAxes.Keys)
                    {
                        if (this.RobotCurrentAxes.ContainsKey(tag))
                        {
                            // Update the existing robot axes
                            this.RobotCurrentAxes[tag] = message.RobotCurrentAxes[tag];

                        }
                        else
                        {
                            // Add new robot axes if they don't exist
                            this.RobotCurrentAxes.Add(tag, message.RobotCurrentAxes[tag]);
                        }
                    }
                    break;
                case MessageType.InputUpdate:
                    // check if there is an input with the given name
                    var inputPlanes = objs.Where(o => o is Param_Plane && o.NickName == message.PlaneNickname);
                    if (inputPlanes == null)
                        return;
                    // The scheduled callback clears the current selection and writes the received
                    // plane as the only persistent value of each matching Param_Plane, expiring
                    // each one. It then sets selection again and redraws the active Rhino view.
                    ActiveGHDoc?.ScheduleSolution(1, doc =>
                    {
                        var selectedObjGuids = ActiveGHDoc.SelectedObjects().Select(o => o.InstanceGuid);
                        foreach (Guid g in selectedObjGuids)
                        {
                            var o = ActiveGHDoc.FindObject(g, false);
                            o.Attributes.Selected = false;
                        }
                        Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.Redraw(); // to help unselect the object
                        ActiveGHDoc.UnselectedObjects();
                        // update and expire the solution for each input
                        foreach (Param_Plane input in inputPlanes.Cast<Param_Plane>())
                        {
                            // Clearing first leaves exactly one plane as the parameter's
                            // persistent data.
                            input.PersistentData.Clear();
                            input.SetPersistentData(new GH_Plane(message.InputUpdate.Value));
                            input.ExpireSolution(true);
                        }
                        // reselect the selected objects
                        foreach (Guid g in selectedObjGuids)
                        {
                            var o = ActiveGHDoc.FindObject(g, false);
                            o.Attributes.Selected = true;
                            o.Attributes.ExpireLayout();  // Forces refresh of UI
                            o.ExpirePreview(true);
                        }
                        Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();

                    });
                    break;

                default:
                    break;
            }
        }



        /// <summary>
        /// Marks the component connected and stops any retry loop. On the first open after a user
        /// connect or URL change, it clears UnitList and asks the server for every unit; the
        /// GetAllUnits reply then rebuilds UnitList in HandleIncomingMessage.
        /// </summary>
        private void Ws_OnOpen(object sender, EventArgs e)
        {
            RhinoApp.WriteLine("Connected!");
            isConnected = true;
            CancelReconnect();
            try
            {
                // request full list of Units stored on the server
                CollabFab.Message message = new CollabFab.Message
                {
                    Type = CollabFab.MessageType.GetAllUnits,
                    Units = Array.Empty<Unit>(),
                };
                string json = message.ToJson(indented: true);
                // The request is built on every open but sent only when firstConnect is set, so
                // automatic reconnects keep the current units.
                if (this.firstConnect)
                {
                    this.UnitList.Clear();
                    WSC.Send(json);
                    this.firstConnect = false;
                }


            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error sending GetAll: " + ex.Message);
            }

        }

        /// <summary>
        /// Schedules a solution that expires the SelectionHighlight component wired to this
        /// component's output. If a unit is selected, it then pushes the given Euler angles and the
        /// hit unit's plane origin into the document objects whose nickname contains MouseTarget.
        /// </summary>
        public void ExpireHighlightComponent(double[] eulAngles, Unit closestHit)
        {
            var doc = Grasshopper.Instances.ActiveDocument;
            doc.ScheduleSolution(1, doc =>
            {
                var recipients = Params.Output[0].Recipients;
                // A recipient's attribute parent is the component that owns that input parameter,
                // so only a SelectionHighlight fed directly by this output can match.
                var highlightComponent = recipients.FirstOrDefault(o => o.Attributes.Parent != null && o.Attributes.Parent.DocObject is SelectionHighlight);
                if (highlightComponent == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No HighlightComponent is in this component's output recipients");
                    return;
                }
                highlightComponent.ExpireSolution(true);
                if (SelectedUnitGuid == Guid.Empty)
                    return;

                var targetSliders = doc.Objects.Where(o => o.NickName.Contains("MouseTarget"));

                foreach (IGH_DocumentObject target in targetSliders)
                {
                    // The part after the first '-' chooses the target, for example
                    // MouseTarget-EulerY receives eulAngles[1]. Every matching nickname must
                    // contain a '-', and objects with other suffixes are only expired and
                    // selected.
                    switch (target.NickName.Split('-')[1])
                    {
                        case "EulerX":
                            GH_NumberSlider sliderX = (GH_NumberSlider)target;
                            // The cast expects an object whose suffix is EulerX, EulerY or EulerZ
                            // to be a number slider.
                            sliderX.SetSliderValue((decimal)eulAngles[0]);
                            break;
                        case "EulerY":
                            GH_NumberSlider sliderY = (GH_NumberSlider)target;
                            sliderY.SetSliderValue((decimal)eulAngles[1]);
                            break;
                        case "EulerZ":
                            GH_NumberSlider sliderZ = (GH_NumberSlider)target;
                            sliderZ.SetSliderValue((decimal)eulAngles[2]);
                            break;
                        case "Origin":
                            Param_Point originParam = (Param_Point)target;
                            originParam.Attributes.Selected = false;
                            originParam.PersistentData.Clear();
                            // Plane is nullable, so the hit unit must have its plane set for
                            // .Value to succeed.
                            originParam.SetPersistentData(new GH_Point(closestHit.Plane.Value.Origin));
                            break;
                    }
                    target.ExpireSolution(true);
                    target.Attributes.Selected = true;
                }
            });

        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Grasshopper identifies this component type by this Guid in saved definitions, so it has
        /// to stay constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("b26f500d-08ce-4aaf-b90a-86eab8703a1b");
    }
}
