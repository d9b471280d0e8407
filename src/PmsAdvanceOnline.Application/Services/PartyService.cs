/*
 * Normalizes paging and lookup arguments for party queries, then hands them to the sales data
 * service, which runs the lookups.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Party;

namespace PmsAdvanceOnline.Application.Services;

public class PartyService : IPartyService
{
    private readonly ISalesDataService _salesDataService;

    public PartyService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<IReadOnlyList<PartyListItemResponse>> GetPartiesAsync(int limit, int offset, string? search, CancellationToken cancellationToken)
    {
        // The limit is forced into the range 1 to 200 and the offset is raised to at least 0. For
        // example, a limit of 500 and an offset of -10 are sent as 200 and 0.
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);

        // The search text is passed through unchanged, including null.
        return _salesDataService.GetPartiesAsync(safeLimit, safeOffset, search, cancellationToken);
    }

    public Task<PartyDetailResponse> GetPartyDetailAsync(int partyCode, CancellationToken cancellationToken)
    {
        // Zero or negative codes are rejected with an exception before any data access.
        if (partyCode <= 0)
        {
            throw new InvalidOperationException("Valid party code is required.");
        }

        return _salesDataService.GetPartyDetailAsync(partyCode, cancellationToken);
    }
}
