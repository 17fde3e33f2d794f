// Stand-in for Grasshopper (Rhino 8): data paths, the data structures that parameters hold and
// DataTree<T>. Plain containers, only what the project and its host call.
using System.Collections;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// The address of a branch in a data tree, such as {0;1}.
    /// </summary>
    public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        /// <summary>
        /// Creates a path from its indices.
        /// </summary>
        public GH_Path(params int[] indices)
        {
            Indices = indices.ToArray();
        }

        /// <summary>
        /// The indices of the path.
        /// </summary>
        public int[] Indices { get; }

        /// <summary>
        /// Orders paths index by index, shorter first on a tie.
        /// </summary>
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Indices.Length, other.Indices.Length); i++)
            {
                if (Indices[i] != other.Indices[i])
                {
                    return Indices[i].CompareTo(other.Indices[i]);
                }
            }
            return Indices.Length.CompareTo(other.Indices.Length);
        }

        /// <summary>
        /// Two paths are equal when their indices are.
        /// </summary>
        public bool Equals(GH_Path other) => other != null && Indices.SequenceEqual(other.Indices);

        /// <summary>
        /// Two paths are equal when their indices are.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as GH_Path);

        /// <summary>
        /// Hash of the indices.
        /// </summary>
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);

        /// <summary>
        /// The path as Grasshopper writes it, such as {0;1}.
        /// </summary>
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    /// <summary>
    /// A data tree that DataTree&lt;T&gt; exposes to the data access.
    /// </summary>
    public interface IGH_DataTree
    {
        /// <summary>
        /// The paths in order.
        /// </summary>
        IList<GH_Path> Paths { get; }

        /// <summary>
        /// The items of one branch.
        /// </summary>
        IList get_Branch(GH_Path path);
    }

    /// <summary>
    /// The branches of data that a parameter holds.
    /// </summary>
    public class GH_Structure<T> : IGH_DataTree
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        /// <summary>
        /// The paths in order.
        /// </summary>
        public IList<GH_Path> Paths => _branches.Keys.ToList();

        /// <summary>
        /// The number of branches.
        /// </summary>
        public int PathCount => _branches.Count;

        /// <summary>
        /// The number of items in all branches.
        /// </summary>
        public int DataCount => _branches.Values.Sum(b => b.Count);

        /// <summary>
        /// True when no branch holds an item.
        /// </summary>
        public bool IsEmpty => DataCount == 0;

        /// <summary>
        /// Adds an item at the end of a branch.
        /// </summary>
        public void Append(T data, GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                _branches.Add(path, branch);
            }
            branch.Add(data);
        }

        /// <summary>
        /// The items of one branch, empty when there is no such branch.
        /// </summary>
        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : new List<T>();

        /// <summary>
        /// Every item, branch by branch.
        /// </summary>
        public IEnumerable<T> AllData(bool skipNulls) => _branches.Values.SelectMany(b => b).Where(d => !skipNulls || d != null);

        /// <summary>
        /// Removes all branches.
        /// </summary>
        public void Clear() => _branches.Clear();
    }
}

namespace Grasshopper
{
    /// <summary>
    /// A tree of items that components hand to tree outputs.
    /// </summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly GH_Structure<T> _structure = new GH_Structure<T>();

        /// <summary>
        /// The paths in order.
        /// </summary>
        public IList<GH_Path> Paths => _structure.Paths;

        /// <summary>
        /// Adds an item at the end of a branch.
        /// </summary>
        public void Add(T data, GH_Path path) => _structure.Append(data, path);

        /// <summary>
        /// Adds items at the end of a branch.
        /// </summary>
        public void AddRange(IEnumerable<T> data, GH_Path path)
        {
            foreach (var item in data)
            {
                _structure.Append(item, path);
            }
        }

        IList IGH_DataTree.get_Branch(GH_Path path) => _structure.get_Branch(path);
    }
}
