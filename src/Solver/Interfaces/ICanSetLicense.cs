/*
 * Lets callers give a solver the contents of its license as a string.
 */
namespace Optimization.Solver.Interfaces
{
    public interface ICanSetLicense
    {
        void SetLicenseString(string licenseContents);
    }
}
