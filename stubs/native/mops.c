/* Stand-in for MOPS.DLL, the MOPS solver library: only GetMOPSVersion, the one entry point the adapter
 * reaches. MOPS checks its licence dongle there; no dongle is present here, so it reports
 * InvalidDongleMissing (1) and the adapter stops. */
#include <stdio.h>

int GetMOPSVersion(char *version)
{
    snprintf(version, 256, "MOPS stand-in 1.0 (no licence dongle)");
    return 1;
}
