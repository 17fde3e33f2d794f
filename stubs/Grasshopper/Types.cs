// Stand-in for Grasshopper (Rhino 8): the goo wrappers that the project hands to parameters, and
// the plain casts that parameters and data access apply. Only what the project calls.
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// A value wrapped for Grasshopper.
    /// </summary>
    public interface IGH_Goo
    {
        /// <summary>
        /// The wrapped value as scripts see it.
        /// </summary>
        object ScriptVariable();
    }

    /// <summary>
    /// A wrapper around one value.
    /// </summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        /// <summary>
        /// Wraps a value.
        /// </summary>
        protected GH_Goo(T value)
        {
            Value = value;
        }

        /// <summary>
        /// The wrapped value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// The wrapped value as scripts see it.
        /// </summary>
        public object ScriptVariable() => Value;
    }

    /// <summary>
    /// A date and time.
    /// </summary>
    public class GH_Time : GH_Goo<DateTime>
    {
        /// <summary>
        /// Wraps a date and time.
        /// </summary>
        public GH_Time(DateTime value) : base(value)
        {
        }
    }

    /// <summary>
    /// A plane.
    /// </summary>
    public class GH_Plane : GH_Goo<Plane>
    {
        /// <summary>
        /// Wraps a plane.
        /// </summary>
        public GH_Plane(Plane value) : base(value)
        {
        }
    }

    /// <summary>
    /// A point.
    /// </summary>
    public class GH_Point : GH_Goo<Point3d>
    {
        /// <summary>
        /// Wraps a point.
        /// </summary>
        public GH_Point(Point3d value) : base(value)
        {
        }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>
    /// The plain casts between the values that parameters hold.
    /// </summary>
    internal static class GH_Convert
    {
        /// <summary>
        /// Unwraps goo and casts to the type; null for no type means the value as it is. A value
        /// that does not cast gives null.
        /// </summary>
        public static object Cast(object value, Type type)
        {
            if (value is Types.IGH_Goo goo)
            {
                value = goo.ScriptVariable();
            }
            if (value == null || type == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            try
            {
                if (type == typeof(string))
                {
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (value is Enum)
                {
                    value = Convert.ToInt64(value);
                }
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
            }
            return null;
        }

        /// <summary>
        /// Casts to T, false when the value is null or does not cast.
        /// </summary>
        public static bool TryCast<T>(object value, out T result)
        {
            var cast = Cast(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            if (cast is T typed)
            {
                result = typed;
                return true;
            }
            result = default;
            return false;
        }
    }
}
