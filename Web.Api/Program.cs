/*
 * Builds the API host with MediatR handlers from the assembly holding IUnitOfWork, infrastructure,
 * versioning, Hangfire and endpoints, then initializes the database before serving requests.
 */
using Application.Abstractions.Data;
using Hangfire;
using Infrastructure;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(IUnitOfWork).Assembly));
builder.Services.AddInfrastructure(builder.Configuration);
builder.Services.AddApiVersioning();
// In-memory storage keeps Hangfire jobs only for the life of the process.
builder.Services.AddHangfire(config => config.UseInMemoryStorage());
builder.Services.AddHangfireServer();
builder.Services.AddEndpoints(typeof(Program).Assembly);

var app = builder.Build();

await app.Services.InitializeDatabaseAsync(app.Configuration);

app.UseAuthentication();
app.UseAuthorization();
app.MapEndpoints();

await app.RunAsync();

public partial class Program;
