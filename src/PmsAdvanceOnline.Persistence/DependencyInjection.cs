/*
 * Wires the persistence layer into dependency injection. It binds the "SqlServer" configuration
 * section to SqlServerOptions and registers the context factory and data services with scoped
 * lifetime.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Persistence.Configuration;
using PmsAdvanceOnline.Persistence.Database;
using PmsAdvanceOnline.Persistence.Services;

namespace PmsAdvanceOnline.Persistence;

public static class DependencyInjection
{
    public static IServiceCollection AddPersistence(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<SqlServerOptions>(options =>
        {
            configuration.GetSection("SqlServer").Bind(options);
        });

        services.AddScoped<PmsDbContextFactory>();
        // The EF Core factory interface resolves to the same scoped PmsDbContextFactory instance,
        // so consumers of either type within one scope share it.
        services.AddScoped<Microsoft.EntityFrameworkCore.IDbContextFactory<PmsDbContext>>(
            provider => provider.GetRequiredService<PmsDbContextFactory>());
        services.AddScoped<IAuthDataService, AuthDataService>();
        services.AddScoped<ISalesDataService, SalesDataService>();

        return services;
    }
}
