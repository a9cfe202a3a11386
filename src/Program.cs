/*
 * Builds and runs the host: it registers the log, the app's services and the controllers, then
 * sends each request through static files, the token middleware and the controllers, and calls
 * InitializeTimers before Run.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using Logger_.NET_;
using Microsoft.AspNetCore.Mvc;
using WelreRix;
using WelreRix.Handlers;

var builder = WebApplication.CreateBuilder(args);

SupportUtils.RSAPrivateKey = builder.Configuration["RSAPrivateKey"];
builder.Services.AddSingleton<Log>();
builder.Services.AddWelreRixServices(builder.Configuration);
// Every action gets AuthDataFilter; a request failing model validation is answered 422 with
// VALIDATION_ERROR and, for each failing field, its error messages.
builder.Services.AddControllers(options => options.Filters.Add<AuthDataFilter>())
    .AddNewtonsoftJson()
    .ConfigureApiBehaviorOptions(options => options.InvalidModelStateResponseFactory = context =>
        new UnprocessableEntityObjectResult(BaseResponse.GenerateResponse(
            context.ModelState.Where(x => x.Value.Errors.Count > 0).ToDictionary(x => x.Key, x => x.Value.Errors.Select(e => e.ErrorMessage)),
            ResponseCode.VALIDATION_ERROR, System.Net.HttpStatusCode.UnprocessableEntity)));

var app = builder.Build();
app.UseStaticFiles();
// Placed ahead of the controllers so HttpContext.Items["AuthData"] is set before AuthDataFilter
// copies it into the request; a request that matches a static file is answered before it gets
// here.
app.UseMiddleware<JwtMiddleware>();
app.MapControllers();
app.UseWelreRix();
app.InitializeTimers();
app.Run();

public partial class Program
{
}
