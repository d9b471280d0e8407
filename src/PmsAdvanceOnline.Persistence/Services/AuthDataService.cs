/*
 * Reads and updates operator and company records for login and logout flows. Each method creates
 * its own short-lived context from the factory and disposes it when the method ends, so no tracked
 * state carries over between calls. Lookups use no-tracking queries. The login and logout updates
 * load a tracked operator, change its fields and save.
 */
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public class AuthDataService : IAuthDataService
{
    private readonly PmsDbContextFactory _dbContextFactory;

    public AuthDataService(PmsDbContextFactory dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    public async Task<Operator?> FindAdminOperatorAsync(string userName, CancellationToken cancellationToken)
    {
        await using var db = _dbContextFactory.CreateDbContext();

        return await db.Operators
            .AsNoTracking()
            .Where(x => x.UserName != null && x.UserName == userName)
            .Where(x => x.GroupNo == 1)
            .Where(x => x.Active)
            .Where(x => x.AllowAppLogin == null || x.AllowAppLogin == 1)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<string> GetCompanyNameAsync(CancellationToken cancellationToken)
    {
        await using var db = _dbContextFactory.CreateDbContext();

        var companyName = await db.Companies
            .AsNoTracking()
            .Where(x => x.Id == 1)
            .Select(x => x.Name)
            .FirstOrDefaultAsync(cancellationToken);

        // The company with Id 1 is preferred. When its name is missing or blank, the lowest-Id
        // company is used instead, and an empty string is returned if that name is also unusable.
        if (!string.IsNullOrWhiteSpace(companyName))
        {
            return companyName.Trim();
        }

        var anyCompanyName = await db.Companies
            .AsNoTracking()
            .OrderBy(x => x.Id)
            .Select(x => x.Name)
            .FirstOrDefaultAsync(cancellationToken);

        return string.IsNullOrWhiteSpace(anyCompanyName) ? string.Empty : anyCompanyName.Trim();
    }

    public async Task UpdateLoginAsync(long operatorId, DateTime utcNow, string node, CancellationToken cancellationToken)
    {
        await using var db = _dbContextFactory.CreateDbContext();

        var entity = await db.Operators.FirstOrDefaultAsync(x => x.Id == operatorId, cancellationToken);
        // An unknown operator id is ignored and nothing is saved.
        if (entity is null)
        {
            return;
        }

        entity.LastLoginDate = utcNow;
        entity.LoginDate = DateOnly.FromDateTime(utcNow);
        entity.Logged = true;
        entity.Node = string.IsNullOrWhiteSpace(node) ? "PmsAdvanceOnline" : node.Trim();

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateLogoutAsync(long operatorId, DateTime utcNow, string node, CancellationToken cancellationToken)
    {
        await using var db = _dbContextFactory.CreateDbContext();

        var entity = await db.Operators.FirstOrDefaultAsync(x => x.Id == operatorId, cancellationToken);
        if (entity is null)
        {
            return;
        }

        entity.LogoutDate = DateOnly.FromDateTime(utcNow);
        entity.Logged = false;
        // Unlike login, a blank node keeps the stored node instead of replacing it with a default.
        entity.Node = string.IsNullOrWhiteSpace(node) ? entity.Node : node.Trim();

        await db.SaveChangesAsync(cancellationToken);
    }
}
