using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.Licensing;

/// <summary>
/// Revalidates an activation through the licensing Worker.
/// </summary>
public interface ILicensingWorkerClient
{
    /// <summary>
    /// Conditions are the activation's recorded conditions; a mismatch is reported as
    /// ValidateOutcome.ConditionsMismatch.
    /// </summary>
    Task<ValidationResult> ValidateAsync(
        string key,
        string activationId,
        IReadOnlyDictionary<string, string> conditions,
        CancellationToken cancellationToken = default);
}
