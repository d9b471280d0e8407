using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Domain.Entities;

namespace PmsAdvanceOnline.Persistence.Database;

/// <summary>
/// The tenant's database. Each set maps to the table of the same name; the factory picks the
/// provider (SQL Server, the offline Access file, or the SQLite stand-in).
/// </summary>
public class PmsDbContext : DbContext
{
    /// <summary>
    /// isAccessProvider is only stored for callers to read; OnModelCreating does not use it, so the
    /// model is the same for every provider.
    /// </summary>
    public PmsDbContext(DbContextOptions<PmsDbContext> options, bool isAccessProvider)
        : base(options)
    {
        IsAccessProvider = isAccessProvider;
    }

    public bool IsAccessProvider { get; }

    public DbSet<Sale> Sales => Set<Sale>();
    public DbSet<SaleDetail> SaleDetails => Set<SaleDetail>();
    public DbSet<Purchase> Purchases => Set<Purchase>();
    public DbSet<PurchaseDetail> PurchaseDetails => Set<PurchaseDetail>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Stock> Stocks => Set<Stock>();
    public DbSet<Party> Parties => Set<Party>();
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<Operator> Operators => Set<Operator>();
    public DbSet<District> Districts => Set<District>();
    public DbSet<Unit> Units => Set<Unit>();
    public DbSet<WebOrder> WebOrders => Set<WebOrder>();

    /// <summary>
    /// Table names are set explicitly rather than left to EF Core conventions, so renaming a DbSet
    /// property does not change the table it maps to.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Sale>().ToTable("Sales");
        modelBuilder.Entity<SaleDetail>().ToTable("SaleDetails");
        modelBuilder.Entity<Purchase>().ToTable("Purchases");
        modelBuilder.Entity<PurchaseDetail>().ToTable("PurchaseDetails");
        modelBuilder.Entity<Product>().ToTable("Products");
        modelBuilder.Entity<Stock>().ToTable("Stocks");
        modelBuilder.Entity<Party>().ToTable("Parties");
        modelBuilder.Entity<Company>().ToTable("Companies");
        modelBuilder.Entity<Operator>().ToTable("Operators");
        modelBuilder.Entity<District>().ToTable("Districts");
        modelBuilder.Entity<Unit>().ToTable("Units");
        modelBuilder.Entity<WebOrder>().ToTable("WebOrders");
    }
}
