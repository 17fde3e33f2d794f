/*
 * Builds telemetry records. A context object holds client, session and participant identity, plus
 * a per-object revision counter. CreateMetadata copies that identity into a TelemetryMetadata,
 * lets the caller override the participant, and attaches correlation, object, revision and
 * interaction values. CreateEvent then copies a metadata's fields into a TelemetryEvent together
 * with outcome fields. Each new event gets a fresh id and a UTC timestamp when constructed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CollabFab
{
    public sealed class TelemetryClientContext
    {
        /// <summary>
        /// Thread-safe map from object id to the last revision handed out for it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, long> _revisions = new ConcurrentDictionary<Guid, long>();

        /// <summary>
        /// Generated once per context instance and never changed afterwards.
        /// </summary>
        public Guid ClientId { get; } = Guid.NewGuid();
        public Guid SessionId { get; private set; }
        public string Source { get; }
        public string ParticipantId { get; private set; }

        public TelemetryClientContext(string source)
        {
            Source = source;
            // An unset or non-GUID environment value fails TryParse, so a random session id is
            // used instead.
            SessionId = Guid.TryParse(Environment.GetEnvironmentVariable("COLLABFAB_SESSION_ID"), out Guid session)
                ? session
                : Guid.NewGuid();
            ParticipantId = Environment.GetEnvironmentVariable("COLLABFAB_PARTICIPANT_ID");
        }

        public bool Configure(string sessionId, string participantId = null)
        {
            // A non-GUID session id returns false and leaves both session and participant
            // unchanged.
            if (!Guid.TryParse(sessionId, out Guid parsed))
            {
                return false;
            }

            SessionId = parsed;
            // A null, empty or whitespace participantId keeps the current participant.
            ParticipantId = string.IsNullOrWhiteSpace(participantId) ? ParticipantId : participantId;
            return true;
        }

        public long NextRevision(Guid objectId)
        {
            // The first call for an id stores and returns 1, and each later call returns one more
            // (2, 3 and so on).
            return _revisions.AddOrUpdate(objectId, 1, (_, revision) => revision + 1);
        }

        public long CurrentRevision(Guid objectId)
        {
            // Returns 0 for an id that has never been advanced, so 0 means no revision issued yet.
            return _revisions.GetValueOrDefault(objectId, 0);
        }

        public TelemetryMetadata CreateMetadata(
            string participantId,
            Guid? correlationId = null,
            Guid? objectId = null,
            long? revision = null,
            string interaction = null)
        {
            // The participant falls back to the context's value only when the argument is null; an
            // empty string is kept. ObjectRevisions is left null.
            return new TelemetryMetadata
            {
                SessionId = SessionId,
                ParticipantId = participantId ?? ParticipantId,
                ClientId = ClientId,
                Source = Source,
                CorrelationId = correlationId,
                ObjectId = objectId,
                Revision = revision,
                Interaction = interaction,
            };
        }

        /// <summary>
        /// metadata must not be null. Its Interaction and ObjectRevisions are not carried over to
        /// the event.
        /// </summary>
        public TelemetryEvent CreateEvent(
            string eventType,
            TelemetryMetadata metadata,
            string robotId = null,
            double? durationMs = null,
            bool? success = null,
            string errorCode = null,
            string errorMessage = null,
            JToken data = null)
        {
            return new TelemetryEvent
            {
                SessionId = metadata.SessionId,
                ParticipantId = metadata.ParticipantId,
                ClientId = metadata.ClientId,
                Source = metadata.Source,
                EventType = eventType,
                CorrelationId = metadata.CorrelationId,
                ObjectId = metadata.ObjectId,
                Revision = metadata.Revision,
                RobotId = robotId,
                DurationMs = durationMs,
                Success = success,
                ErrorCode = errorCode,
                ErrorMessage = errorMessage,
                Data = data,
            };
        }
    }

    public sealed class TelemetryMetadata
    {
        [JsonProperty("session_id")]
        public Guid SessionId { get; set; }

        [JsonProperty("participant_id")]
        public string ParticipantId { get; set; }

        [JsonProperty("client_id")]
        public Guid ClientId { get; set; }

        [JsonProperty("correlation_id")]
        public Guid? CorrelationId { get; set; }

        [JsonProperty("object_id")]
        public Guid? ObjectId { get; set; }

        [JsonProperty("revision")]
        public long? Revision { get; set; }

        [JsonProperty("interaction")]
        public string Interaction { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; } = string.Empty;

        /// <summary>
        /// Not set by CreateMetadata; filled only by callers or by deserialization.
        /// </summary>
        [JsonProperty("object_revisions")]
        public Dictionary<Guid, long> ObjectRevisions { get; set; }
    }

    public sealed class TelemetryEvent
    {
        /// <summary>
        /// Defaults apply at construction; deserialized JSON that contains these keys overwrites
        /// them.
        /// </summary>
        [JsonProperty("event_id")]
        public Guid EventId { get; set; } = Guid.NewGuid();

        [JsonProperty("timestamp")]
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        [JsonProperty("session_id")]
        public Guid SessionId { get; set; }

        [JsonProperty("participant_id")]
        public string ParticipantId { get; set; }

        /// <summary>
        /// Nullable here, unlike the non-nullable ClientId in TelemetryMetadata, so an event can be
        /// built without one.
        /// </summary>
        [JsonProperty("client_id")]
        public Guid? ClientId { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; } = string.Empty;

        [JsonProperty("event_type")]
        public string EventType { get; set; } = string.Empty;

        [JsonProperty("correlation_id")]
        public Guid? CorrelationId { get; set; }

        [JsonProperty("object_id")]
        public Guid? ObjectId { get; set; }

        [JsonProperty("revision")]
        public long? Revision { get; set; }

        [JsonProperty("robot_id")]
        public string RobotId { get; set; }

        [JsonProperty("duration_ms")]
        public double? DurationMs { get; set; }

        [JsonProperty("success")]
        public bool? Success { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Free-form JSON payload; CreateEvent passes it through unchanged.
        /// </summary>
        [JsonProperty("data")]
        public JToken Data { get; set; }
    }
}
