/*
 * Returns one page of parties, optionally filtered by a search term. A projection keeps only
 * parties with a code and turns null text columns into empty strings. The filter is then added,
 * and the query is sorted by name and then code. The database returns the first offset + limit
 * rows, and the offset is skipped in memory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Contracts.Sales;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<IReadOnlyList<PartyListItemResponse>> GetPartiesAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken = default)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // Because nulls are replaced with empty strings, Like never compares against null, and
        // every response field is non-null.
        var query = dbContext.Parties
            .AsNoTracking()
            .Where(party => party.PCode != null)
            .Select(party => new
            {
                PartyCode = party.PCode!.Value,
                PartyName = party.PName ?? string.Empty,
                City = party.City ?? string.Empty,
                State = party.State ?? string.Empty,
                Address1 = party.Address1 ?? string.Empty,
                Phone = party.Phone1 ?? string.Empty,
                GstNo = party.GstNo ?? string.Empty,
            });

        if (!string.IsNullOrWhiteSpace(search))
        {
            // The trimmed term is wrapped in % so that it matches anywhere inside each text
            // column.
            var term = search.Trim();
            var like = $"%{term}%";

            // A numeric term also matches an exact party code. For example, "105" finds code 105
            // as well as any name or phone containing "105".
            if (int.TryParse(term, out var partyCode))
            {
                query = query.Where(x =>
                    x.PartyCode == partyCode ||
                    EF.Functions.Like(x.PartyName, like) ||
                    EF.Functions.Like(x.City, like) ||
                    EF.Functions.Like(x.State, like) ||
                    EF.Functions.Like(x.Address1, like) ||
                    EF.Functions.Like(x.Phone, like) ||
                    EF.Functions.Like(x.GstNo, like));
            }
            else
            {
                query = query.Where(x =>
                    EF.Functions.Like(x.PartyName, like) ||
                    EF.Functions.Like(x.City, like) ||
                    EF.Functions.Like(x.State, like) ||
                    EF.Functions.Like(x.Address1, like) ||
                    EF.Functions.Like(x.Phone, like) ||
                    EF.Functions.Like(x.GstNo, like));
            }
        }

        // Sorting by code after name gives rows with the same name a fixed order, so consecutive
        // pages neither overlap nor skip rows. With offset 20 and limit 10, 30 rows are fetched.
        var parties = await query
            .OrderBy(x => x.PartyName)
            .ThenBy(x => x.PartyCode)
            .Take(offset + limit)
            .Select(x => new PartyListItemResponse
            {
                PartyCode = x.PartyCode,
                PartyName = x.PartyName,
                City = x.City,
                State = x.State,
                Address1 = x.Address1,
                Phone = x.Phone,
                GstNo = x.GstNo,
            })
            .ToListAsync(cancellationToken);

        // Continuing that example, the first 20 rows are dropped in memory, which returns rows 21
        // to 30.
        return parties
            .Skip(offset)
            .Take(limit)
            .ToList();
    }
}
