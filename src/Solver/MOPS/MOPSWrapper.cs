/*
 * P/Invoke declarations for the native MOPS.DLL, plus an enum of license states. Every function
 * returns an int code. The solution getters return status and objective through out parameters and
 * write into IntPtr buffers the caller supplies. PutModel passes the whole model in one call as
 * counts plus IntPtr arrays.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Optimization.Solver.MOPS
{
    /// <summary>
    /// Zero means no limits, positive values are invalid licenses, and negative values are valid
    /// licenses with limits or without solutions.
    /// </summary>
    public enum MOPSLicenseType
    {
        ValidNoLimits = 0,
        InvalidDongleMissing = 1,
        InvalidTimeLimit = 2,
        ValidTimeLimit = -3,
        ValidSizeLimit = -4,
        ValidTimeAndSizeLimit = -5,
        ValidNoSolution = -6
    }

    /// <summary>
    /// The externs bind by file name, so MOPS.DLL must be found by the platform loader at first
    /// call, or DllNotFoundException is thrown.
    /// </summary>
    public static class MOPSDLLFunctions
    {
        const string MOPSDLL = "MOPS.DLL";

        [DllImport(MOPSDLL)]
        public static extern int Finish();

        /// <summary>
        /// String arguments marshal as ANSI, the default character set for DllImport.
        /// </summary>
        [DllImport(MOPSDLL)]
        public static extern int GenFileNames(string sFileName);

        /// <summary>
        /// The StringBuilder must be given enough capacity before the call, because the native side
        /// writes into its buffer.
        /// </summary>
        [DllImport(MOPSDLL)]
        public static extern int GetMOPSVersion(StringBuilder sbValue);

        /// <summary>
        /// The caller allocates and frees the three IntPtr buffers; the native code writes through
        /// them, so each must be large enough.
        /// </summary>
        [DllImport(MOPSDLL)]
        public static extern int GetIPSolution(out int iIpSta,
                                                out double dIpFunct,
                                                IntPtr daXs,
                                                IntPtr daDj,
                                                IntPtr iaSta);

        [DllImport(MOPSDLL)]
        public static extern int GetLPSolution(out int iLpSta,
                                                out double dLpFunct,
                                                IntPtr daXs,
                                                IntPtr daDj,
                                                IntPtr iaSta);

        /// <summary>
        /// As with the version query, sbValue needs capacity set beforehand to receive the value.
        /// </summary>
        [DllImport(MOPSDLL)]
        public static extern int GetParameter(string sParameter,
                                                StringBuilder sbValue);

        [DllImport(MOPSDLL)]
        public static extern int Initialize();

        [DllImport(MOPSDLL)]
        public static extern int Optimize(int iDirection,
                                            out int iStatus,
                                            out int iPhase,
                                            out double dObjFunc);

        /// <summary>
        /// Native code reads every IntPtr array during the call, so each must point to unmanaged or
        /// pinned memory that holds at least as many entries as the counts passed.
        /// </summary>
        [DllImport(MOPSDLL)]
        public static extern int PutModel(int iIntype,
                                            double dINF,
                                            int iNRows,
                                            int iNCols,
                                            int iNNz,
                                            IntPtr iaRowIndices,
                                            IntPtr iaColIndices,
                                            IntPtr daNZs,
                                            IntPtr daLBs,
                                            IntPtr daUBs,
                                            IntPtr daCosts,
                                            IntPtr iaColTypes);

        [DllImport(MOPSDLL)]
        public static extern int ReadProfile(string sFileName);

        /// <summary>
        /// The delegate marshals as a function pointer; if the native side keeps it after the call,
        /// the caller must keep the delegate referenced, or garbage collection can invalidate it.
        /// </summary>
        [DllImport(MOPSDLL)]
        public static extern int SetCallback(
            Delegate pCB,
            int iCBType);

        [DllImport(MOPSDLL)]
        public static extern int SetParameter(string sParameter);

        [DllImport(MOPSDLL)]
        public static extern int SetLicense(int iLicenseNUmber);
    }
}
