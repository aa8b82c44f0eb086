// Stand-in for the Gurobi .NET API: the environment keeps the parameters set on it. The licensed-vendor
// (ISV) constructors always refuse, as a licence server without a licence for them would.
using System;
using System.Collections.Generic;

namespace Gurobi
{
    public class GRBEnv : IDisposable
    {
        internal readonly Dictionary<GRB.IntParam, int> IntParams = new Dictionary<GRB.IntParam, int>();
        internal readonly Dictionary<GRB.DoubleParam, double> DoubleParams = new Dictionary<GRB.DoubleParam, double>();
        internal readonly Dictionary<GRB.StringParam, string> StringParams = new Dictionary<GRB.StringParam, string>();

        public GRBEnv()
        {
        }

        public GRBEnv(string logfile, string isvname, string appname, string isvkey)
        {
            throw new GRBException("No licence for the licensed-vendor environment of " + isvname + " / " + appname + ".");
        }

        public GRBEnv(string logfile, string isvname, string appname, int expiration, string isvkey)
            : this(logfile, isvname, appname, isvkey)
        {
        }

        /// <summary>
        /// A model's own environment: a copy of the parameters of the one it was made from.
        /// </summary>
        internal GRBEnv(GRBEnv parent)
        {
            foreach (var parameter in parent.IntParams)
                IntParams[parameter.Key] = parameter.Value;
            foreach (var parameter in parent.DoubleParams)
                DoubleParams[parameter.Key] = parameter.Value;
            foreach (var parameter in parent.StringParams)
                StringParams[parameter.Key] = parameter.Value;
        }

        public void Set(GRB.IntParam parameter, int value)
        {
            IntParams[parameter] = value;
        }

        public void Set(GRB.DoubleParam parameter, double value)
        {
            DoubleParams[parameter] = value;
        }

        public void Set(GRB.StringParam parameter, string value)
        {
            StringParams[parameter] = value;
        }

        public void Dispose()
        {
        }
    }
}
