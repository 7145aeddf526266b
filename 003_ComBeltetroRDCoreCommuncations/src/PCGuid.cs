/*
 * Generates a new GUID, returning Guid.Empty instead of throwing if generation fails.
 */
using System;
namespace Com.Beltetro.RD.Core.Communcations {
    public class PCGuid {
        public PCGuid() {
        }
        public static System.Guid NewGuid() {
            try {
                return Guid.NewGuid();
            } catch {
                // Callers detect failure by comparing the result with Guid.Empty.
                return Guid.Empty;
            }
        }
    }
}
