/*
 * Describes this plugin library to Grasshopper. It gives the library's name, a fixed identifier
 * and a version read from the compiled assembly, with no icon and empty description and author
 * fields.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace CollabFabGH
{
    public class CollabFabGHInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "CollabFabGH";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return null;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "";
            }
        }
        public override Guid Id
        {
            get
            {
                // This fixed identifier marks the library, so it must stay the same from build to
                // build.
                return new Guid("15cbd8f2-1faf-4d6e-9667-5569f364feee");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "";
            }
        }
        public override string AuthorContact
        {
            get
            {
                return "";
            }
        }
        public override string AssemblyVersion
        {
            // The version is read from the assembly's metadata at run time, so it follows the
            // build settings rather than a constant here.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }
    }
}
