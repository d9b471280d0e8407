/*
 * Lists parties one page at a time using limit, offset and an optional search string, and loads a
 * single party's detail by its integer code.
 */
using PmsAdvanceOnline.Contracts.Party;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IPartyService
{
    Task<IReadOnlyList<PartyListItemResponse>> GetPartiesAsync(int limit, int offset, string? search, CancellationToken cancellationToken);

    Task<PartyDetailResponse> GetPartyDetailAsync(int partyCode, CancellationToken cancellationToken);
}
