// Stand-in for RhinoCommon (Rhino 8): Rhino.Runtime.CommonObject, the base of GeometryBase,
// with only FromJSON.
//
// FromJSON reads this stand-in's own plain format (a motion-planning server stand-in writes it):
// a JSON object {"type":"Mesh","vertices":[[x,y,z],...],"faces":[[a,b,c,d],...]}
// (a face of three indices is a triangle). It returns a Mesh for that, and null for empty
// text, text that is not JSON, or any other "type".

using System.Text.Json;
using Rhino.Geometry;

namespace Rhino.Runtime
{
    /// <summary>Base class of RhinoCommon objects.</summary>
    public abstract class CommonObject
    {
        /// <summary>Reads an object from this stand-in's JSON format (see the file header); null when it is not a mesh.</summary>
        public static CommonObject FromJSON(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            try
            {
                using var document = JsonDocument.Parse(json);
                var root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object
                    || !root.TryGetProperty("type", out var type)
                    || type.ValueKind != JsonValueKind.String
                    || type.GetString() != "Mesh")
                {
                    return null;
                }
                var mesh = new Mesh();
                if (root.TryGetProperty("vertices", out var vertices))
                {
                    foreach (var v in vertices.EnumerateArray())
                    {
                        mesh.Vertices.Add(v[0].GetDouble(), v[1].GetDouble(), v[2].GetDouble());
                    }
                }
                if (root.TryGetProperty("faces", out var faces))
                {
                    foreach (var f in faces.EnumerateArray())
                    {
                        if (f.GetArrayLength() == 3)
                        {
                            mesh.Faces.AddFace(f[0].GetInt32(), f[1].GetInt32(), f[2].GetInt32());
                        }
                        else
                        {
                            mesh.Faces.AddFace(f[0].GetInt32(), f[1].GetInt32(), f[2].GetInt32(), f[3].GetInt32());
                        }
                    }
                }
                return mesh;
            }
            catch (Exception)
            {
                // Not JSON, or not shaped like the format above.
                return null;
            }
        }
    }
}
