// Stand-in for RhinoCommon (Rhino 8): Rhino.Geometry.Mesh with its vertex and face lists
// (adding, reading and transforming vertices and faces only).

namespace Rhino.Geometry
{
    /// <summary>A polygon mesh of triangles and quads.</summary>
    public class Mesh : GeometryBase
    {
        /// <summary>The mesh vertices.</summary>
        public MeshVertexList Vertices { get; } = new MeshVertexList();

        /// <summary>The mesh faces.</summary>
        public MeshFaceList Faces { get; } = new MeshFaceList();

        /// <summary>Moves every vertex by the transform.</summary>
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i] = xform.ApplyToPoint(Vertices[i]);
            }
            return true;
        }
    }

    /// <summary>The vertices of a mesh.</summary>
    public class MeshVertexList
    {
        private readonly List<Point3d> points = new List<Point3d>();

        /// <summary>The number of vertices.</summary>
        public int Count => points.Count;

        /// <summary>The vertex at the given index.</summary>
        public Point3d this[int index]
        {
            get { return points[index]; }
            set { points[index] = value; }
        }

        /// <summary>Adds a vertex and returns its index.</summary>
        public int Add(Point3d vertex)
        {
            points.Add(vertex);
            return points.Count - 1;
        }

        /// <summary>Adds a vertex and returns its index.</summary>
        public int Add(double x, double y, double z)
        {
            return Add(new Point3d(x, y, z));
        }
    }

    /// <summary>The faces of a mesh.</summary>
    public class MeshFaceList
    {
        private readonly List<MeshFace> faces = new List<MeshFace>();

        /// <summary>The number of faces.</summary>
        public int Count => faces.Count;

        /// <summary>The face at the given index.</summary>
        public MeshFace this[int index] => faces[index];

        /// <summary>Adds a quad face and returns its index.</summary>
        public int AddFace(int a, int b, int c, int d)
        {
            faces.Add(new MeshFace { A = a, B = b, C = c, D = d });
            return faces.Count - 1;
        }

        /// <summary>Adds a triangle (stored with D == C) and returns its index.</summary>
        public int AddFace(int a, int b, int c)
        {
            return AddFace(a, b, c, c);
        }
    }

    /// <summary>A mesh face given by vertex indices; a triangle has D == C.</summary>
    public struct MeshFace
    {
        /// <summary>The first vertex index.</summary>
        public int A { get; set; }

        /// <summary>The second vertex index.</summary>
        public int B { get; set; }

        /// <summary>The third vertex index.</summary>
        public int C { get; set; }

        /// <summary>The fourth vertex index (equal to C for a triangle).</summary>
        public int D { get; set; }
    }
}
