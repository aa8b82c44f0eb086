using Optimization.Solver.MOPS;
using Xunit;

namespace Optimization.Tests
{
    public class MopsTests
    {
        [Fact]
        public void TheSolverStopsAtItsLicenceCheckWithoutADongle()
        {
            // The stand-in MOPS.DLL is found and answers; a missing library would give another message.
            var error = Assert.Throws<ApplicationException>(() => new MOPSSolver());
            Assert.Equal("Cannot find dongle for MOPS.", error.Message);
        }
    }
}
