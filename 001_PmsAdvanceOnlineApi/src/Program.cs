using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using PmsAdvanceOnline.Api.Options;
using PmsAdvanceOnline.Api.Services;
using PmsAdvanceOnline.Application;
using PmsAdvanceOnline.Infrastructure;
using PmsAdvanceOnline.Infrastructure.Options;
using PmsAdvanceOnline.Persistence;

// The web root is named explicitly so the host creates wwwroot when it is missing. Profile photos
// are written there at run time and served by the static file middleware.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    WebRootPath = "wwwroot"
});
var configuration = builder.Configuration;

builder.Services.AddApplication();
builder.Services.AddInfrastructure(configuration);
builder.Services.AddPersistence(configuration);
builder.Services.AddControllers();

// Access tokens are validated with the same issuer, audience and HMAC-SHA256 key that
// JwtTokenService signs them with. The settings are read through IOptions<JwtOptions>, so they
// come from the same "Jwt" section that AddInfrastructure binds.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
    .Configure<IOptions<JwtOptions>>((bearerOptions, jwtOptions) =>
    {
        var jwt = jwtOptions.Value;
        bearerOptions.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = jwt.Issuer,
            ValidAudience = jwt.Audience,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.SigningKey)),
            ClockSkew = TimeSpan.FromSeconds(30)
        };
    });
builder.Services.AddAuthorization();

builder.Services.Configure<OfflineRuntimeOptions>(configuration.GetSection("OfflineRuntime"));
builder.Services.Configure<TrialOptions>(configuration.GetSection("Trial"));
builder.Services.AddSingleton<ProfilePhotoStorage>();
// The tracker is a singleton so a job started by one request can be polled by later ones.
builder.Services.AddSingleton<IOfflineSyncProgressTracker, OfflineSyncProgressTracker>();
builder.Services.AddScoped<IOfflineDatabaseSyncService, OfflineDatabaseSyncService>();
builder.Services.AddSingleton<ITrialAccessService, TrialAccessService>();

var app = builder.Build();

app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program { }
