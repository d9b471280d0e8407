/*
 * Declares the data steps behind sign-in: finding an operator by user name (null when the result
 * is absent), reading an optional company name, and recording login and logout times with a node
 * string.
 */
using PmsAdvanceOnline.Domain.Entities;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IAuthDataService
{
    Task<Operator?> FindAdminOperatorAsync(string userName, CancellationToken cancellationToken);
    Task<string?> GetCompanyNameAsync(CancellationToken cancellationToken);
    Task UpdateLoginAsync(long operatorId, DateTime utcNow, string node, CancellationToken cancellationToken);
    Task UpdateLogoutAsync(long operatorId, DateTime utcNow, string node, CancellationToken cancellationToken);
}
