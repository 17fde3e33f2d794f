/*
 * Represents one fabrication unit as a JSON record whose placement is held in two forms: a Rhino
 * Plane and a seven-number pose (x, y, z, then quaternion A, B, C, D). Each placement constructor
 * treats one form as canonical, derives the other, then calls SyncDerivedGeometry to rebuild the
 * collision box and box mesh. Plane and Mesh are not serialized, so a deserialized unit has them
 * null until SyncDerivedGeometry runs with poseIsCanonical. Reading goes through
 * UnitJsonConverter, which also records in SuppliedProperties which JSON property names were
 * present.
 */
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.Linq;

namespace CollabFab
{
    [JsonConverter(typeof(UnitJsonConverter))]
    public class Unit
    {
        /// <summary>
        /// Names of the JSON properties present when this unit was last read, compared
        /// case-insensitively, so "Pose" and "pose" count as the same entry.
        /// </summary>
        private readonly HashSet<string> _suppliedProperties =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// UnitJsonConverter uses this constructor and fills in properties afterwards. Nothing is
        /// set here, so Guid is Guid.Empty, dates are DateTimeOffset.MinValue, and collections and
        /// InstanceType are null. The non-nullable enums are 0 (Designed, Low, Unreachable), not
        /// Unset.
        /// </summary>
        public Unit()
        {

        }

        /// <summary>
        /// Plane-canonical constructor: it assigns a new random Guid, MinValue dates, empty strings
        /// and lists and Unset enums, and derives Pose from the plane.
        /// </summary>
        public Unit(string designer, IEnumerable<double> dimensions, Plane plane, Color color)
        {
            Builder = string.Empty;
            BuiltDate = DateTimeOffset.MinValue;
            Color = color;
            CommentMessages = [];
            ConfirmedDate = DateTimeOffset.MinValue;
            Connections = [];
            Cost = 0;
            CreatedDate = DateTimeOffset.MinValue;
            Designer = designer;
            DesignerViewPose = [];
            Dimensions = dimensions;
            Guid = Guid.NewGuid();
            InspectedDate = DateTimeOffset.MinValue;
            Inspector = string.Empty;
            Materials = [];
            Plane = plane;
            Pose = PlaneToPose(plane);
            Priority = Priority.Unset;
            Reachability = Reachability.Unset;
            RemovalDate = DateTimeOffset.MinValue;
            Removed = false;
            Remover = string.Empty;
            Restorer = string.Empty;
            Status = Status.Unset;
            InstanceType = CollabFab.InstanceType.Unset;
            Tags = [];
            Weight = 0;

            // Dimensions must have at least three values, or building the collision box and mesh
            // throws in ElementAt.
            SyncDerivedGeometry(poseIsCanonical: false, planeIsCanonical: true, generateMesh: true);
        }

        /// <summary>
        /// Treats the pose as the source of truth.
        /// </summary>
        public Unit(string designer, IEnumerable<double> dimensions, IEnumerable<double> pose, Color color)
        {
            Builder = string.Empty;
            BuiltDate = DateTimeOffset.MinValue;
            Color = color;
            CommentMessages = [];
            ConfirmedDate = DateTimeOffset.MinValue;
            Connections = [];
            Cost = 0;
            CreatedDate = DateTimeOffset.MinValue;
            Designer = designer;
            DesignerViewPose = [];
            Dimensions = dimensions;
            Guid = Guid.NewGuid();
            InspectedDate = DateTimeOffset.MinValue;
            Inspector = string.Empty;
            Materials = [];
            // PoseToPlane reads indexes 0 to 6, so a pose with fewer than seven values throws
            // here.
            Plane = PoseToPlane(pose);
            Pose = pose;
            Priority = Priority.Unset;
            Reachability = Reachability.Unset;
            RemovalDate = DateTimeOffset.MinValue;
            Removed = false;
            Remover = string.Empty;
            Restorer = string.Empty;
            Status = Status.Unset;
            InstanceType = CollabFab.InstanceType.Unset;
            Tags = [];
            Weight = 0;

            SyncDerivedGeometry(poseIsCanonical: true, planeIsCanonical: false, generateMesh: true);
        }

        #region Serialization and Persistence Methods
        /// <summary>
        /// The literal JSON null yields null. Any other input is read through UnitJsonConverter, so
        /// the result also records which properties the text supplied.
        /// </summary>
        public static Unit? FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Unit>(json);
        }

        /// <summary>
        /// The converter's CanWrite is false, so this uses Newtonsoft's default writer with the
        /// JsonProperty names. Plane, Mesh, Telemetry and SuppliedProperties are skipped because of
        /// JsonIgnore.
        /// </summary>
        public string ToJson(bool indented = true)
        {
            return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// The quaternion is taken with A as the scalar part. It rotates WorldXY, and then the
        /// origin is set to x, y, z. For the pose [1, 2, 3, 1, 0, 0, 0], the identity quaternion
        /// leaves WorldXY unrotated and the plane sits at (1, 2, 3).
        /// </summary>
        public static Plane? PoseToPlane(IEnumerable<double> pose)
        {
            var d = pose.ToArray();
            var q = new Quaternion(d[3], d[4], d[5], d[6]);
            q.GetRotation(out Transform xform);
            // WorldXY's origin is at zero, so the rotation does not move it, and the origin
            // assigned afterwards is used exactly as given.
            var plane = Rhino.Geometry.Plane.WorldXY;
            plane.Transform(xform);
            plane.Origin = new Point3d(d[0], d[1], d[2]);

            return plane;
        }

        /// <summary>
        /// Inverse of PoseToPlane: the origin, multiplied by scale, becomes x, y, z, and the
        /// rotation from WorldXY to the plane's axes becomes A, B, C, D. With scale 0.001, an
        /// origin at (1000, 0, 0) gives x = 1.
        /// </summary>
        public static double[] PlaneToPose(Plane plane, double scale = 1.0)
        {
            var mod_plane = new Plane(plane);
            var point = mod_plane.Origin * scale;
            // With the copy's origin at zero, orientation is the only difference left between it
            // and WorldXY.
            mod_plane.Origin = Point3d.Origin;
            var q = Quaternion.Rotation(Rhino.Geometry.Plane.WorldXY, mod_plane);

            return [
                point.X, point.Y, point.Z,
                q.A, q.B, q.C, q.D
            ];
        }

        /// <summary>
        /// Aligns the derived fields with whichever placement form the caller marks as canonical.
        /// The pose branch runs only if Pose is non-null; otherwise the plane branch runs if its
        /// flag is set and Plane has a value. With neither flag set, Plane and Pose stay as they
        /// are. CollisionBox is always rebuilt. Mesh is rebuilt only when generateMesh is true, and
        /// becomes null if Plane or Dimensions is missing.
        /// </summary>
        public void SyncDerivedGeometry(
            bool poseIsCanonical = false,
            bool planeIsCanonical = false,
            bool generateMesh = true)
        {
            if (poseIsCanonical && Pose != null)
            {
                Plane = PoseToPlane(Pose);
            }
            else if (planeIsCanonical)
            {
                if (Plane.HasValue)
                    Pose = PlaneToPose(Plane.Value);
            }

            // The collision box is built after the sync above, so it reflects whichever form was
            // just derived.
            CollisionBox = GenerateCollisionBox();

            if (generateMesh)
                Mesh = Plane.HasValue && Dimensions != null ? MeshBoxFromPlane(Plane.Value, Dimensions) : null;
        }

        /// <summary>
        /// Generates a collision box from plane, dimensions, and pose.
        /// </summary>
        /// <returns>Dictionary with keys: center, half, quat</returns>
        private Dictionary<string, double[]> GenerateCollisionBox()
        {
            // Missing values fall back to WorldXY, a 1×1×1 box and the identity pose, so a unit
            // with no geometry gets a unit cube at the world origin. The center comes from the
            // plane but quat comes from the pose, so they agree only after a sync. For dimensions
            // [2, 4, 6], half is [1, 2, 3].
            var currentPlane = Plane ?? Rhino.Geometry.Plane.WorldXY;
            var dimensions = Dimensions ?? [1.0, 1.0, 1.0];
            var pose = Pose ?? [0, 0, 0, 1, 0, 0, 0];

            return new Dictionary<string, double[]>
            {
                { "center", [currentPlane.Origin.X, currentPlane.Origin.Y, currentPlane.Origin.Z] },
                { "half", [dimensions.ElementAt(0) / 2.0, dimensions.ElementAt(1) / 2.0, dimensions.ElementAt(2) / 2.0] },
                { "quat", [pose.ElementAt(3), pose.ElementAt(4), pose.ElementAt(5), pose.ElementAt(6)] }
            };
        }

        /// <summary>
        /// Builds a closed six-quad box centered on the plane origin. Width runs along the plane's
        /// X axis and depth along Y, and the height is split evenly above and below along Z.
        /// Vertices 0–3 form the bottom ring and 4–7 the top ring in the same corner order, and the
        /// face index lists depend on that order.
        /// </summary>
        private static Mesh MeshBoxFromPlane(Plane plane, IEnumerable<double> dimensions)
        {
            double width = dimensions.ElementAt(0);
            double depth = dimensions.ElementAt(1);
            double halfHeight = dimensions.ElementAt(2) / 2.0;

            var p0 = plane.PointAt(-width / 2.0, -depth / 2.0);
            var p1 = plane.PointAt(width / 2.0, -depth / 2.0);
            var p2 = plane.PointAt(width / 2.0, depth / 2.0);
            var p3 = plane.PointAt(-width / 2.0, depth / 2.0);

            var offset = plane.ZAxis * halfHeight;

            var mesh = new Mesh();
            mesh.Vertices.Add(p0 - offset);
            mesh.Vertices.Add(p1 - offset);
            mesh.Vertices.Add(p2 - offset);
            mesh.Vertices.Add(p3 - offset);
            mesh.Vertices.Add(p0 + offset);
            mesh.Vertices.Add(p1 + offset);
            mesh.Vertices.Add(p2 + offset);
            mesh.Vertices.Add(p3 + offset);

            // The two caps come first, then four side faces, each joining one bottom edge to the
            // matching top edge.
            mesh.Faces.AddFace(0, 1, 2, 3);
            mesh.Faces.AddFace(4, 5, 6, 7);
            mesh.Faces.AddFace(0, 1, 5, 4);
            mesh.Faces.AddFace(1, 2, 6, 5);
            mesh.Faces.AddFace(2, 3, 7, 6);
            mesh.Faces.AddFace(3, 0, 4, 7);

            return mesh;
        }
        #endregion

        #region RhinoCommon Helper Methods

        /// <summary>
        /// Returns the active viewport's camera frame as a pose. It needs an open Rhino document
        /// with an active view.
        /// </summary>
        public static double[] GetDesignerViewFromRhinoView()
        {
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetCameraFrame(out var plane);

            return PlaneToPose(plane);
        }

        #endregion

        #region Base Unit Properties

        [JsonProperty("guid")]
        public Guid Guid { get; set; }
        [JsonProperty("designer")]
        public string? Designer { get; set; }
        [JsonProperty("modifier")]
        public string? Modifier { get; set; }
        [JsonProperty("created_date")]
        public DateTimeOffset CreatedDate { get; set; }
        [JsonProperty("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }
        [JsonProperty("remover")]
        public string? Remover { get; set; }
        [JsonProperty("removed")]
        public bool Removed { get; set; }
        [JsonProperty("removal_date")]
        public DateTimeOffset RemovalDate { get; set; }
        [JsonProperty("restorer")]
        public string? Restorer { get; set; }
        [JsonProperty("restore_date")]
        public DateTimeOffset? RestoreDate { get; set; }
        /// <summary>
        /// MeshBoxFromPlane reads these as width, depth and height, and GenerateCollisionBox halves
        /// them. Fewer than three values make either method throw.
        /// </summary>
        [JsonProperty("dimensions")]
        public IEnumerable<double>? Dimensions { get; set; }
        /// <summary>
        /// Seven values: translation x, y, z, then quaternion A, B, C, D, in the layout PlaneToPose
        /// produces.
        /// </summary>
        [JsonProperty("pose")]
        public IEnumerable<double>? Pose { get; set; }
        [JsonProperty("color")]
        public Color Color { get; set; }
        [JsonProperty("status")]
        public Status Status { get; set; }
        [JsonProperty("connections")]
        public List<Guid>? Connections { get; set; }
        [JsonProperty("materials")]
        public List<string>? Materials { get; set; }
        [JsonProperty("tags")]
        public List<string>? Tags { get; set; }
        /// <summary>
        /// Nullable, unlike the other enum properties, so a parameterless-constructed unit has no
        /// instance type rather than Test (0).
        /// </summary>
        [JsonProperty("instance_type")]
        public InstanceType? InstanceType { get; set; }
        [JsonProperty("comment_msgs")]
        public List<string>? CommentMessages { get; set; }

        #endregion

        #region Preview v2 Properties

        [JsonProperty("designer_view_pose")]
        public double[]? DesignerViewPose { get; set; }
        [JsonProperty("modifier_view_pose")]
        public double[]? ModifierViewPose { get; set; }
        [JsonProperty("builder")]
        public string? Builder { get; set; }
        [JsonProperty("inspector")]
        public string? Inspector { get; set; }
        [JsonProperty("confirmed_date")]
        public DateTimeOffset ConfirmedDate { get; set; }
        [JsonProperty("built_date")]
        public DateTimeOffset BuiltDate { get; set; }
        [JsonProperty("inspected_date")]
        public DateTimeOffset InspectedDate { get; set; }
        [JsonProperty("reachability")]
        public Reachability Reachability { get; set; }
        /// <summary>
        /// Not serialized; SyncDerivedGeometry rebuilds it from Pose after reading.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public Plane? Plane { get; set; }
        [JsonProperty("priority")]
        public Priority Priority { get; set; }
        [JsonProperty("weight")]
        public double Weight { get; set; }
        [JsonProperty("cost")]
        public double Cost { get; set; }
        /// <summary>
        /// Serialized as GenerateCollisionBox produces it, with the keys center, half and quat.
        /// </summary>
        [JsonProperty("collision_box")]
        public Dictionary<string, double[]>? CollisionBox { get; set; }
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public Mesh? Mesh { get; set; }
        [NotMapped]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public TelemetryMetadata? Telemetry { get; set; }

        /// <summary>
        /// Empty for units built by the placement constructors; filled only when UnitJsonConverter
        /// reads JSON into this instance.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public IReadOnlySet<string> SuppliedProperties => _suppliedProperties;

        /// <summary>
        /// Replaces the previous set rather than adding to it, so after repeated reads only the
        /// latest JSON's property names remain.
        /// </summary>
        internal void SetSuppliedProperties(IEnumerable<string> propertyNames)
        {
            _suppliedProperties.Clear();
            _suppliedProperties.UnionWith(propertyNames);
        }

        #endregion
    }
}
