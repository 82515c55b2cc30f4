using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Gets the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    var manager = new ResourceManager("AC.GalveVo.Framework.LogicEngine.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Gets or sets the culture used for resource lookups.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Gets the message used when too few parameters are given to the macro expansion rule.
        /// </summary>
        internal static string InsufficientMacroParameters
        {
            get { return ResourceManager.GetString("InsufficientMacroParameters", resourceCulture); }
        }

        /// <summary>
        /// Gets the message used when the regex rule does not receive three parameters.
        /// </summary>
        internal static string RegexTakesThreeParametersMessage
        {
            get { return ResourceManager.GetString("RegexTakesThreeParametersMessage", resourceCulture); }
        }
    }
}
