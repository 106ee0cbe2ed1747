/*
 * Wires the infrastructure into the service container and prepares the database at start-up.
 * AddInfrastructure registers settings, the SQLite context (also exposed as the unit of work),
 * Identity with roles, JWT bearer authentication using the same Jwt settings TokenProvider signs
 * with, and the repositories and helpers. InitializeDatabaseAsync runs after the container is
 * built: it creates the schema, then seeds roles, an admin user, the twelve months and the Excel
 * template columns, each only when missing, so repeated start-ups add nothing twice.
 */
using System.Text;
using Application.Abstractions.Authentication;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Email;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Month;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Files;
using Application.Abstractions.GenericRepository;
using Application.Dapper;
using Application.Helper;
using Domain.Application.Entities;
using Domain.Application.Entities.Users;
using Infrastructure.Authentication;
using Infrastructure.Database;
using Infrastructure.Email;
using Infrastructure.Excel;
using Infrastructure.Files;
using Infrastructure.Repositories;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using NPOI.XSSF.UserModel;

namespace Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));
        services.AddDbContext<ApplicationDbContext>(options => options.UseSqlite(configuration.GetConnectionString("Database")));
        // Returns the same scoped context instance, so IUnitOfWork and Identity share one change
        // tracker within a request.
        services.AddScoped<IUnitOfWork>(sp => sp.GetRequiredService<ApplicationDbContext>());
        // AddIdentityCore registers the user and role managers without cookie authentication,
        // leaving authentication to the JWT scheme below.
        services.AddIdentityCore<User>()
            .AddRoles<IdentityRole>()
            .AddEntityFrameworkStores<ApplicationDbContext>()
            .AddDefaultTokenProviders();

        // ClockSkew of zero makes tokens invalid exactly at their expiry instead of after the
        // default five-minute grace.
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
            .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = configuration["Jwt:Issuer"],
                ValidAudience = configuration["Jwt:Audience"],
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"])),
                ClockSkew = TimeSpan.Zero
            });
        services.AddAuthorization();
        services.AddHttpContextAccessor();
        services.AddScoped<IUserContext, UserContext>();
        // A singleton, since TokenProvider holds only IConfiguration, which is itself a singleton.
        services.AddSingleton<ITokenProvider, TokenProvider>();
        services.AddTransient<IEmailService, EmailService>();
        services.AddScoped<IDapperFactory, DapperFactory>();
        services.AddScoped<IExcelUtility, ExcelUtility>();
        services.AddSingleton<IFileStore, FileStore>();

        services.AddScoped<IUserRespository, UserRespository>();
        services.AddScoped<IEmployerAnnualReturnsRepository, EmployerAnnualReturnsRepository>();
        services.AddScoped<IEmployerReturnRepository, EmployerReturnRepository>();
        services.AddScoped<IEmployerFormAReturnsRepository, EmployerFormAReturnsRepository>();
        services.AddScoped<IEmployerMonthlyReturnsRepository, EmployerMonthlyReturnsRepository>();
        services.AddScoped<IEmployerSupportRepository, EmployerSupportRepository>();
        services.AddScoped<IWithholdingReturnRepository, WithholdingReturnRepository>();
        services.AddScoped<IMonthsRepository, MonthsRepository>();
        return services;
    }

    public static async Task InitializeDatabaseAsync(this IServiceProvider services, IConfiguration configuration)
    {
        // The context and Identity managers are registered as scoped, so they are resolved from a
        // fresh scope that is disposed when the method ends.
        using var scope = services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        // Creates the tables from the model only when the database does not exist; it applies no
        // migrations and does not alter an existing schema.
        await context.Database.EnsureCreatedAsync();

        var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
        // Creates only missing roles, so a rerun leaves existing roles untouched.
        foreach (var role in Roles.All)
        {
            if (!await roleManager.RoleExistsAsync(role))
            {
                await roleManager.CreateAsync(new IdentityRole(role));
            }
        }

        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
        var adminEmail = configuration["AdminUser:Email"];
        // The admin is seeded only when no user has that email, so an existing admin, password
        // included, is left as is.
        if (await userManager.FindByEmailAsync(adminEmail) is null)
        {
            var admin = new User { UserName = adminEmail, Email = adminEmail, FirstName = "Administrator", IsAccountActivated = true, EmailConfirmed = true };
            var created = await userManager.CreateAsync(admin, configuration["AdminUser:Password"]);
            if (!created.Succeeded)
            {
                // A failed create, such as a password breaking Identity's rules, stops start-up
                // with the error descriptions joined by spaces.
                throw new InvalidOperationException(string.Join(" ", created.Errors.Select(e => e.Description)));
            }

            // The role is assigned only after a successful create.
            await userManager.AddToRoleAsync(admin, Roles.Admin);
        }

        // Months are seeded only into an empty table; if any month row exists, none are added.
        if (!await context.Set<Months>().AnyAsync())
        {
            // Year 2000 serves only to build a date, and the invariant culture gives English
            // names, so month 3 yields March.
            context.Set<Months>().AddRange(Enumerable.Range(1, 12).Select(month => new Months
            {
                MonthId = month,
                MonthName = new DateTime(2000, month, 1).ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture)
            }));
            await context.SaveChangesAsync();
        }

        // The upload templates' header rows are the ExcelStructure rows that uploads are checked against.
        var templateFolder = Path.Combine(scope.ServiceProvider.GetRequiredService<IHostEnvironment>().ContentRootPath, "TemplateFolders");
        // A missing folder gives an empty list, so no templates are read.
        foreach (var template in Directory.Exists(templateFolder) ? Directory.GetFiles(templateFolder, "*.xlsx") : [])
        {
            // The file name without extension becomes ExcelName, so Returns.xlsx is stored as
            // Returns.
            var excelName = Path.GetFileNameWithoutExtension(template);
            // A template already recorded under that name is skipped, so editing the file later
            // does not update its stored columns.
            if (await context.Set<ExcelStructure>().AnyAsync(x => x.ExcelName == excelName))
            {
                continue;
            }

            // The stream is disposed at the end of each iteration.
            using var stream = File.OpenRead(template);
            // Only the first row of the first sheet is read, and blank header cells are dropped,
            // so a gap in the header leaves a gap in the positions.
            var headings = new XSSFWorkbook(stream).GetSheetAt(0).GetRow(0).Cells.Where(c => !string.IsNullOrWhiteSpace(c.ToString()));
            // Names are trimmed, and the position is the zero-based cell index plus one, so a
            // header in column C (index 2) is stored as 3.
            context.Set<ExcelStructure>().AddRange(headings.Select(c => new ExcelStructure { ExcelName = excelName, ColumnName = c.ToString().Trim(), ColumnPosition = c.ColumnIndex + 1 }));
            // Saved per template, so each template's rows are committed before the next file is
            // opened.
            await context.SaveChangesAsync();
        }
    }
}
