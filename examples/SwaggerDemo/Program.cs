/*
 * Binds the Swagger section, registers controllers and Swagger with an extra X-Tenant header, then
 * applies Swagger before mapping controllers.
 */
using GarsaNex.Util.Swagger;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration.GetSection("Swagger").Get<SwaggerConfig>();

builder.Services.AddControllers();
SwaggerHelper.Config(builder.Services, config, new List<string> { "X-Tenant" });

var app = builder.Build();
SwaggerHelper.Apply(app, config);
app.MapControllers();
app.Run();
