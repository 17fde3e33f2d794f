/*
 * Short string constants naming where a telemetry event comes from and what kind of event it is.
 * TelemetrySource values are lowercase abbreviations, and TelemetryEventType values follow a
 * dotted area.action pattern. Because they are const, each value is compiled into any code that
 * reads it, so changing one means rebuilding those callers too.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Rhino.Geometry;

namespace CollabFab
{
    /// <summary>
    /// Each value is a short lowercase tag rather than the full name used in the constant's
    /// identifier, for example "wss" for WebSocketServer.
    /// </summary>
    public static class TelemetrySource
    {
        public const string Rhino = "rh";
        public const string Grasshopper = "gh";
        public const string WebSocketServer = "wss";
        public const string Database = "db";
    }

    /// <summary>
    /// Event names are grouped by the prefix before the dot (session, client, preview, design,
    /// robot, ws, db, solver, telemetry), so a consumer can filter events by that prefix alone.
    /// </summary>
    public static class TelemetryEventType
    {
        public const string SessionJoined = "session.joined";
        public const string SessionLeft = "session.left";
        public const string ClientConnected = "client.connected";
        public const string ClientDisconnected = "client.disconnected";
        public const string ClientReconnected = "client.reconnected";
        public const string PreviewCreated = "preview.created";
        public const string PreviewUpdated = "preview.updated";
        public const string PreviewDeleted = "preview.deleted";
        public const string DesignCommitted = "design.committed";
        public const string DesignUpdated = "design.updated";
        public const string DesignDeleted = "design.deleted";
        public const string RobotRequested = "robot.requested";
        public const string RobotCompleted = "robot.completed";
        public const string RobotFailed = "robot.failed";
        /// <summary>
        /// Multi-word actions use an underscore rather than a second dot, so each name contains
        /// exactly one dot between area and action.
        /// </summary>
        public const string RobotResultBroadcast = "robot.result_broadcast";
        public const string RobotResultStale = "robot.result_stale";
        public const string RobotTimeout = "robot.timeout";
        public const string WebSocketMessageReceived = "ws.message_received";
        public const string WebSocketMessageBroadcast = "ws.message_broadcast";
        public const string WebSocketInvalidMessage = "ws.invalid_message";
        public const string WebSocketBroadcastFailed = "ws.broadcast_failed";
        public const string DatabaseWriteFailed = "db.write_failed";
        public const string SolverUnavailable = "solver.unavailable";
        public const string TelemetryWriteFailed = "telemetry.write_failed";
    }
}
