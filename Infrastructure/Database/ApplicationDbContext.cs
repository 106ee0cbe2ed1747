/*
 * The EF Core context behind both Identity and the unit of work. It builds the Identity model,
 * applies every configuration class found in the domain assembly and registers a few entities
 * directly. It then rewrites SQL Server column settings so the model can be created on SQLite.
 */
using Application.Abstractions.Data;
using Domain.Application.Entities;
using Domain.Application.Entities.DATccApplications;
using Domain.Application.Entities.DirectAssessments;
using Domain.Application.Entities.Users;
using Domain.External.Entities;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Database;

public sealed class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
    : IdentityDbContext<User>(options), IUnitOfWork
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs first, so the Identity tables are in the model before configurations are applied
        // and before the rewrite loop sees them.
        base.OnModelCreating(modelBuilder);
        // Scans the assembly holding Individualcontact for IEntityTypeConfiguration classes and
        // applies each one.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(Individualcontact).Assembly);
        // Entities added directly, on top of those picked up from configuration classes.
        modelBuilder.Entity<DirectAssessment>();
        modelBuilder.Entity<DATccApplication>();
        modelBuilder.Entity<EmployeeAnnualReturns>();
        modelBuilder.Entity<WithholdingReturn>();

        // SQLite stands in for SQL Server: swap the two SQL Server-only column settings.
        foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties()))
        {
            // The loop runs after all entities are added, so it covers these too; a property
            // mapped as nvarchar(max) becomes TEXT.
            if (property.GetColumnType() == "nvarchar(max)")
            {
                property.SetColumnType("TEXT");
            }

            if (property.GetDefaultValueSql() == "(getdate())")
            {
                property.SetDefaultValueSql("CURRENT_TIMESTAMP");
            }
        }
    }
}
