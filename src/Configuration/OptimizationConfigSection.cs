namespace Optimization.Configuration
{
    using System.Configuration;

    /// <summary>
    /// The section "optimization" of the application's config file: the model's behaviour and the
    /// solvers' library paths.
    /// </summary>
    public class OptimizationConfigSection : ConfigurationSection
    {
        internal const string OptimizationConfigSectionSectionName = "optimization";

        /// <summary>
        /// The section of the application's config file, or null where it has none.
        /// </summary>
        public static OptimizationConfigSection Instance
        {
            get { return (OptimizationConfigSection)ConfigurationManager.GetSection(OptimizationConfigSectionSectionName); }
        }

        [ConfigurationProperty("model")]
        public ModelElement ModelElement
        {
            get { return (ModelElement)base["model"]; }
        }

        [ConfigurationProperty("solvers")]
        public SolversCollection SolverItems
        {
            get { return (SolversCollection)base["solvers"]; }
        }
    }

    public class ModelElement : ConfigurationElement
    {
        /// <summary>
        /// "auto" or "manual".
        /// </summary>
        [ConfigurationProperty("behavior", DefaultValue = "auto")]
        public string Behavior
        {
            get { return (string)base["behavior"]; }
        }
    }

    public class SolverElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
        }

        /// <summary>
        /// The folder of the solver's native library.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)base["path"]; }
        }
    }
}
