using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using PmsAdvanceOnline.Api.Options;
using PmsAdvanceOnline.Api.Services;
using PmsAdvanceOnline.Application;
using PmsAdvanceOnline.Infrastructure;
using PmsAdvanceOnline.Infrastructure.Options;
using PmsAdvanceOnline.Persistence;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

// Profile photos are written under the web root at run time and served by the static file
// middleware. When no wwwroot folder exists at startup the host leaves the web root unset, so it
// is created here; a web root given by settings is left as it is.
if (string.IsNullOrWhiteSpace(builder.Environment.WebRootPath))
{
    builder.Environment.WebRootPath = Path.Combine(builder.Environment.ContentRootPath, "wwwroot");
    Directory.CreateDirectory(builder.Environment.WebRootPath);
    builder.Environment.WebRootFileProvider = new PhysicalFileProvider(builder.Environment.WebRootPath);
}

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
        // Refresh tokens carry the same key, issuer and audience; only a token typed "access"
        // opens [Authorize] endpoints.
        bearerOptions.Events = new JwtBearerEvents
        {
            OnTokenValidated = context =>
            {
                if (context.Principal?.FindFirst("typ")?.Value != "access")
                {
                    context.Fail("Token is not an access token.");
                }

                return Task.CompletedTask;
            }
        };
    });
builder.Services.AddAuthorization();

builder.Services.Configure<OfflineRuntimeOptions>(configuration.GetSection("OfflineRuntime"));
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
