/*
 * Checks that the optimization config section sets the default model behaviour and the solver path
 * table. UseConfig rewrites the application's own config file and refreshes the cached sections,
 * so each Model built afterwards reads the new file. The finally block deletes the file again, so
 * later tests in the same process do not inherit a section.
 */
using System.Configuration;
using Optimization.Configuration;
using Xunit;

namespace Optimization.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// {0} is where each case inserts an optional model element; the solver list with one entry
        /// named Gurobi650 is in every formatted variant.
        /// </summary>
        private const string Section = "<?xml version=\"1.0\"?><configuration><configSections>"
            + "<section name=\"optimization\" type=\"Optimization.Configuration.OptimizationConfigSection, Optimization\"/>"
            + "</configSections><optimization>{0}<solvers><solver name=\"Gurobi650\" path=\"lib/gurobi\"/></solvers></optimization></configuration>";

        /// <summary>
        /// Writes the application's config file (none when text is null) and has the next read take it.
        /// </summary>
        internal static void UseConfig(string text)
        {
            var path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            if (text == null)
                File.Delete(path);
            else
                File.WriteAllText(path, text);
            // Both sections are refreshed so the next read parses the rewritten file instead of a
            // cached copy; configSections holds the declaration of the optimization section's
            // type.
            ConfigurationManager.RefreshSection("configSections");
            ConfigurationManager.RefreshSection("optimization");
        }

        [Fact]
        public void ModelBehaviourAndSolverPathsComeFromTheSection()
        {
            try
            {
                UseConfig(null);
                Assert.Null(OptimizationConfigSection.Instance);
                // With no file there is no section, and a new Model falls back to Auto.
                Assert.Equal(ModelBehavior.Auto, new Model().ModelBehavior);

                UseConfig(string.Format(Section, "<model behavior=\"Manual\"/>"));
                Assert.Equal(ModelBehavior.Manual, new Model().ModelBehavior);
                Assert.Equal("lib/gurobi", OptimizationConfigSection.Instance.SolverItems["Gurobi650"].Path);

                // An empty {0} keeps the section but drops the model element, so the behaviour
                // returns to Auto.
                UseConfig(string.Format(Section, ""));
                Assert.Equal(ModelBehavior.Auto, new Model().ModelBehavior);
            }
            finally
            {
                UseConfig(null);
            }
        }
    }
}
