// Stand-in for the real motion-planning server. It is a plain HTTP server with two routes:
// POST /generate takes a CuroboCall request and answers a CuroboCall response computed from it
// (reachable when every target, scaled by curobo_scale, lies within 1.3 of the origin; one joint
// configuration per target, the start with its first joint turned towards the target; velocity,
// acceleration and jerk as successive differences). POST /shrink-wrap takes a Message with units
// and answers the axis-aligned box around all their collision boxes as a mesh in this JSON form:
// {"type":"Mesh","vertices":[[x,y,z],...],"faces":[[a,b,c,d],...]}
// A request it cannot read gets a 400 with a short text.

using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace CollabFab.Servers
{
    /// <summary>
    /// HTTP stand-in for the motion-planning server (POST /generate and POST /shrink-wrap).
    /// </summary>
    public sealed class MotionPlanningServer : ListenerServer
    {
        /// <summary>
        /// Largest distance from the world origin, after scaling, that counts as reachable.
        /// </summary>
        public const double Reach = 1.3;

        /// <summary>
        /// Creates a server that will listen on the given host and port once started.
        /// </summary>
        public MotionPlanningServer(string host, int port)
            : base(host, port)
        {
        }

        /// <summary>
        /// The server's base address, e.g. "http://localhost:5000".
        /// </summary>
        public string Url => $"http://{Host}:{Port}";

        /// <inheritdoc/>
        protected override Task ServeAsync(HttpListenerContext context)
        {
            Answer(context);
            return Task.CompletedTask;
        }

        private static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                string path = request.Url?.AbsolutePath;
                string json;
                if (request.HttpMethod == "POST" && path == "/generate")
                {
                    json = Generate(body);
                }
                else if (request.HttpMethod == "POST" && path == "/shrink-wrap")
                {
                    json = ShrinkWrap(body);
                }
                else
                {
                    throw new BadRequestException($"unknown route {request.HttpMethod} {path}");
                }

                Write(response, 200, "application/json", json);
            }
            catch (Exception ex) when (ex is BadRequestException || ex is JsonException)
            {
                Write(response, 400, "text/plain", "Bad request: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Motion-planning server: failed to answer ({ex.Message})");
                try
                {
                    response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// Plans a path for a CuroboCall request and returns the CuroboCall response as JSON.
        /// </summary>
        private static string Generate(string body)
        {
            var call = CuroboCall.FromJson(body) ?? throw new BadRequestException("empty body");
            var targets = call.Targets?.Select(t => t?.ToArray()).ToList();
            var start = call.Start?.ToArray();
            if (targets == null || targets.Count == 0)
            {
                throw new BadRequestException("missing targets");
            }

            if (start == null || start.Length == 0)
            {
                throw new BadRequestException("missing start");
            }

            if (targets.Any(t => t == null || t.Length < 3))
            {
                throw new BadRequestException("a target has fewer than 3 values");
            }

            double scale = call.CuroboScale ?? 1.0;
            bool reachable = targets.All(t => Math.Sqrt(t[0] * t[0] + t[1] * t[1] + t[2] * t[2]) * Math.Abs(scale) <= Reach);
            if (!reachable)
            {
                var none = CuroboCall.ComputeResponse(new List<double[]>(), Reachability.Unreachable);
                none.Velocity = new List<double[]>();
                none.Acceleration = new List<double[]>();
                none.Jerk = new List<double[]>();
                return none.ToJson();
            }

            var path = new List<double[]>();
            foreach (var target in targets)
            {
                var joints = (double[])start.Clone();
                joints[0] = Math.Atan2(target[1], target[0]);
                path.Add(joints);
            }

            var answer = CuroboCall.ComputeResponse(path, Reachability.Reachable);
            answer.Velocity = Differences(path);
            answer.Acceleration = Differences(answer.Velocity);
            answer.Jerk = Differences(answer.Acceleration);
            return answer.ToJson();
        }

        /// <summary>
        /// Row i is rows[i] - rows[i - 1]; the first row is zeros.
        /// </summary>
        private static List<double[]> Differences(List<double[]> rows)
        {
            var result = new List<double[]>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = new double[rows[i].Length];
                if (i > 0)
                {
                    for (int j = 0; j < row.Length; j++)
                    {
                        row[j] = rows[i][j] - rows[i - 1][j];
                    }
                }

                result.Add(row);
            }

            return result;
        }

        /// <summary>
        /// Returns the mesh JSON of the axis-aligned box around the collision boxes of the units
        /// in a ShrinkWrapRequest Message.
        /// </summary>
        private static string ShrinkWrap(string body)
        {
            var message = Message.FromJson(body) ?? throw new BadRequestException("empty body");
            var units = message.Units?.ToList();
            if (units == null || units.Count == 0)
            {
                throw new BadRequestException("missing units");
            }

            var min = new[] { double.MaxValue, double.MaxValue, double.MaxValue };
            var max = new[] { double.MinValue, double.MinValue, double.MinValue };
            foreach (var unit in units)
            {
                foreach (var corner in Corners(unit))
                {
                    for (int k = 0; k < 3; k++)
                    {
                        min[k] = Math.Min(min[k], corner[k]);
                        max[k] = Math.Max(max[k], corner[k]);
                    }
                }
            }

            var vertices = new[]
            {
                new[] { min[0], min[1], min[2] },
                new[] { max[0], min[1], min[2] },
                new[] { max[0], max[1], min[2] },
                new[] { min[0], max[1], min[2] },
                new[] { min[0], min[1], max[2] },
                new[] { max[0], min[1], max[2] },
                new[] { max[0], max[1], max[2] },
                new[] { min[0], max[1], max[2] },
            };
            var faces = new[]
            {
                new[] { 0, 1, 2, 3 },
                new[] { 4, 5, 6, 7 },
                new[] { 0, 1, 5, 4 },
                new[] { 1, 2, 6, 5 },
                new[] { 2, 3, 7, 6 },
                new[] { 3, 0, 4, 7 },
            };
            return JsonConvert.SerializeObject(new { type = "Mesh", vertices, faces });
        }

        /// <summary>
        /// The 8 corners of a unit's oriented collision box: ±half rotated by quat, plus center.
        /// </summary>
        private static IEnumerable<double[]> Corners(Unit unit)
        {
            var box = unit?.CollisionBox;
            if (box == null
                || !box.TryGetValue("center", out var center) || center == null || center.Length < 3
                || !box.TryGetValue("half", out var half) || half == null || half.Length < 3
                || !box.TryGetValue("quat", out var quat) || quat == null || quat.Length < 4)
            {
                throw new BadRequestException("a unit has no complete collision_box");
            }

            double norm = Math.Sqrt(quat.Sum(q => q * q));
            if (norm == 0)
            {
                throw new BadRequestException("a unit's collision_box quat is zero");
            }

            double a = quat[0] / norm, b = quat[1] / norm, c = quat[2] / norm, d = quat[3] / norm;
            foreach (int sx in new[] { -1, 1 })
            {
                foreach (int sy in new[] { -1, 1 })
                {
                    foreach (int sz in new[] { -1, 1 })
                    {
                        double x = sx * half[0], y = sy * half[1], z = sz * half[2];
                        // v' = v + a t + u x t, with u = (b, c, d) and t = 2 (u x v).
                        double tx = 2 * (c * z - d * y), ty = 2 * (d * x - b * z), tz = 2 * (b * y - c * x);
                        yield return new[]
                        {
                            center[0] + x + a * tx + (c * tz - d * ty),
                            center[1] + y + a * ty + (d * tx - b * tz),
                            center[2] + z + a * tz + (b * ty - c * tx),
                        };
                    }
                }
            }
        }

        /// <summary>
        /// A request the server cannot read; answered with 400.
        /// </summary>
        private sealed class BadRequestException : Exception
        {
            public BadRequestException(string message)
                : base(message)
            {
            }
        }
    }
}
