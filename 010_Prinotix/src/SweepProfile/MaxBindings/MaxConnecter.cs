/*
 * Holds only a private command enumeration whose single member is GetSelectedSweeps.
 */
using Prinotix.Sweep;
using Prinotix.Sweep.Localization;

namespace SweepProfile.MaxBindings {
    public class MaxConnecter {
        private enum Commands : int {
            GetSelectedSweeps
        }
    }
}
