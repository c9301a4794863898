/*
 * Integration tests for SwaggerHelper, each starting an in-memory server the way an application
 * does and checking what it serves. Config builds a ShowSwagger mode with either two groups or
 * one, Start wraps controller mapping between SwaggerHelper.Config and Apply, and Document fetches
 * and parses /{group}/swagger.json. The tests cover per-group documents, path casing, enum schema
 * text, the UI's document list with and without a virtual path, header security schemes, Basic
 * authentication and the hidden mode.
 */
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using GarsaNex.Util.Swagger;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarsaNex.Util.Tests;

/// <summary>
/// The group names here must match the group ids built by Config, or the actions would not land in
/// the user and order documents.
/// </summary>
[ApiController, ApiExplorerSettings(GroupName = "user"), Route("Api/Users")]
public class UserController : ControllerBase
{
    [HttpGet("GetById/{Id}")]
    public string GetById(int Id) => "user " + Id;
}

[ApiController, ApiExplorerSettings(GroupName = "order"), Route("Api/Orders")]
public class OrderController : ControllerBase
{
    /// <summary>
    /// Takes two enum parameters, so the order document carries schemas for both Color and Size.
    /// </summary>
    [HttpGet("ByColor")]
    public Color ByColor(Color color, Size size) => color;
}

/// <summary>颜色</summary>
public enum Color
{
    [Description("红色")]
    Red = 1,
    /// <summary>
    /// Green has no Description, so its schema entry is just "2=Green".
    /// </summary>
    Green = 2,
}

/// <summary>
/// Neither explicit values nor a summary, so its description starts at 0 and has no leading summary
/// line.
/// </summary>
public enum Size { Small, Large }

public class SwaggerHelperTests
{
    /// <summary>
    /// The one-group option uses the id "all", which no controller names; OneDocumentPerGroup shows
    /// that a single group still collects every controller.
    /// </summary>
    static SwaggerConfig Config(ShowSwagger show, string virtualPath = "", bool oneGroup = false) => new()
    {
        ShowSwagger = show,
        VirtualPath = virtualPath,
        SwaggerGroups = oneGroup ? [new("all", "All API")] : [new("user", "User API"), new("order", "Order API")],
    };

    /// <summary>
    /// 像应用一样启动测试服务器：Config、Build、Apply、MapControllers
    /// </summary>
    static async Task<HttpClient> Start(SwaggerConfig config, List<string> heads = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // AddApplicationPart makes MVC discover the controllers defined in this test assembly.
        builder.Services.AddControllers().AddApplicationPart(typeof(SwaggerHelperTests).Assembly);
        SwaggerHelper.Config(builder.Services, config, heads);
        var app = builder.Build();
        SwaggerHelper.Apply(app, config);
        app.MapControllers();
        await app.StartAsync();
        return app.GetTestClient();
    }

    static async Task<JsonNode> Document(HttpClient client, string groupId) =>
        JsonNode.Parse(await client.GetStringAsync($"/{groupId}/swagger.json"));

    [Fact]
    public async Task OneDocumentPerGroup()
    {
        var client = await Start(Config(ShowSwagger.ONLY_JSON));
        var user = await Document(client, "user");
        Assert.Equal("User API", (string)user["info"]["title"]);
        // The info version is a local timestamp in yyyy-MM-dd HH:mm:ss, so it must parse and lie
        // within a minute before now.
        var version = DateTime.ParseExact((string)user["info"]["version"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        Assert.InRange(DateTime.Now - version, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        // Each segment gets a lower-case first letter: Api becomes api, Users becomes users,
        // GetById becomes getById, while {Id} stays as written.
        Assert.Equal(["/api/users/getById/{Id}"], user["paths"].AsObject().Select(x => x.Key));
        var order = await Document(client, "order");
        Assert.Equal("Order API", (string)order["info"]["title"]);
        Assert.Equal(["/api/orders/byColor"], order["paths"].AsObject().Select(x => x.Key));

        // 只有一个组时，所有控制器都在它的文档里
        var all = await Document(await Start(Config(ShowSwagger.ONLY_JSON, oneGroup: true)), "all");
        // Two paths: the user action and the order action together.
        Assert.Equal(2, all["paths"].AsObject().Count);
    }

    [Fact]
    public async Task PathSegmentsStartLowerCase()
    {
        var user = await Document(await Start(Config(ShowSwagger.ONLY_JSON)), "user");
        Assert.NotNull(user["paths"]["/api/users/getById/{Id}"]);
    }

    [Fact]
    public async Task EnumSchemaDescribesItsMembersOnce()
    {
        var order = await Document(await Start(Config(ShowSwagger.ONLY_JSON)), "order");
        var schemas = order["components"]["schemas"];
        // The schema description is the enum's summary, a newline, then value=Name pairs joined by
        // "; ", with ": text" added only for members that have a Description.
        Assert.Equal("颜色\n1=Red: 红色; 2=Green", (string)schemas["Color"]["description"]);
        Assert.Equal("0=Small; 1=Large", (string)schemas["Size"]["description"]);
    }

    [Fact]
    public async Task UiListsEveryGroupDocument()
    {
        // With virtual path "/a", each document URL in the UI list gets that prefix, in Config
        // group order, and try-it-out is off under SHOW_UI.
        var html = await (await Start(Config(ShowSwagger.SHOW_UI, "/a"))).GetStringAsync("/swagger/index.html");
        Assert.Contains("""[{"url":"/a/user/swagger.json","name":"user"},{"url":"/a/order/swagger.json","name":"order"}]""", html);
        Assert.Contains("tryItOutEnabled: false", html);

        var withoutVirtualPath = """[{"url":"/user/swagger.json","name":"user"},{"url":"/order/swagger.json","name":"order"}]""";
        html = await (await Start(Config(ShowSwagger.SHOW_UI))).GetStringAsync("/swagger/index.html");
        Assert.Contains(withoutVirtualPath, html);

        // 本地调试时不带虚拟路径，并可以调试
        html = await (await Start(Config(ShowSwagger.LOCAL_DEBUG, "/a"))).GetStringAsync("/swagger/index.html");
        Assert.Contains(withoutVirtualPath, html);
        Assert.Contains("tryItOutEnabled: true", html);

        // ONLY_JSON still serves the documents but not the UI page.
        var client = await Start(Config(ShowSwagger.ONLY_JSON));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/user/swagger.json")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/swagger/index.html")).StatusCode);
    }

    [Fact]
    public async Task LocalDebugAddsHeaderSecuritySchemes()
    {
        // Under LOCAL_DEBUG, an Authorization scheme comes first, then one scheme per extra header
        // passed in heads.
        var user = await Document(await Start(Config(ShowSwagger.LOCAL_DEBUG), ["X-Tenant"]), "user");
        var schemes = user["components"]["securitySchemes"].AsObject();
        Assert.Equal(["Authorization", "X-Tenant"], schemes.Select(x => x.Key));
        // Each scheme is a header apiKey whose name equals its key.
        Assert.All(schemes, x => Assert.Equal((x.Key, "apiKey", "header"), ((string)x.Value["name"], (string)x.Value["type"], (string)x.Value["in"])));

        user = await Document(await Start(Config(ShowSwagger.SHOW_UI), ["X-Tenant"]), "user");
        // Outside LOCAL_DEBUG no schemes are added, even when headers are given.
        Assert.Null(user["components"]["securitySchemes"]);
    }

    [Fact]
    public async Task BasicAuthGuardsUiAndDocuments()
    {
        var config = Config(ShowSwagger.SHOW_UI);
        config.BasicAuth = true;
        config.BasicAuthUserName = "admin";
        config.BasicAuthPassword = "swagger";
        var client = await Start(config);

        // Sends a GET, adding Basic credentials as "user:password" encoded to UTF-8 and then
        // Base64 when given.
        async Task<HttpResponseMessage> Get(string path, string credentials)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (credentials != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            }
            return await client.SendAsync(request);
        }

        foreach (var path in new[] { "/swagger/index.html", "/user/swagger.json", "/order/swagger.json" })
        {
            // Both a missing header and a wrong password must give 401 with the Swagger realm
            // challenge, on the UI page and on each document.
            foreach (var credentials in new[] { null, "admin:wrong" })
            {
                var denied = await Get(path, credentials);
                Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);
                Assert.Equal("Basic realm=\"Swagger\"", denied.Headers.WwwAuthenticate.ToString());
            }
            Assert.Equal(HttpStatusCode.OK, (await Get(path, "admin:swagger")).StatusCode);
        }

        // 应用自己的接口不需要认证
        Assert.Equal("user 7", await client.GetStringAsync("/Api/Users/GetById/7"));
    }

    [Fact]
    public async Task HideServesNothing()
    {
        // HIDE serves neither the documents nor the UI page.
        var client = await Start(Config(ShowSwagger.HIDE));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/user/swagger.json")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/swagger/index.html")).StatusCode);
    }
}
