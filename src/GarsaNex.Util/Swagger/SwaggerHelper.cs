/*
 * Registers NSwag OpenAPI documents, one per configured group, and serves them from a shared
 * SwaggerConfig. Config runs on the service collection and Apply on the pipeline, and both must
 * get the same config, because Apply finds documents by the group ids that Config gave them.
 * ShowSwagger sets what is exposed: HIDE makes both methods do nothing, ONLY_JSON skips the UI,
 * and LOCAL_DEBUG adds header security schemes and enables try-it-out. Optional basic auth runs as
 * a middleware placed ahead of the document and UI middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NSwag;
using NSwag.Generation.AspNetCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarsaNex.Util.Swagger.Internals;
using Microsoft.AspNetCore.Http;

namespace GarsaNex.Util.Swagger;

public static class SwaggerHelper
{
    /// <summary>
    /// 配置
    /// </summary>
    /// <param name="services"></param>
    /// <param name="config"></param>
    /// <param name="heads">额外添加的请求头</param>
    public static void Config(IServiceCollection services, SwaggerConfig config, List<string> heads = null)
    {
        // 只隐藏
        if (config.ShowSwagger == ShowSwagger.HIDE)
        {
            return;
        }

        // 配置每个Swagger组
        foreach (var item in config.SwaggerGroups)
        {
            services.AddOpenApiDocument((settings) =>
            {
                // With one group, ApiGroupNames stays unset so that document covers every
                // operation; with several, each document is filtered to its own group id.
                if (config.SwaggerGroups.Count > 1)
                {
                    settings.ApiGroupNames = new[] { item.GroupId };
                }

                // 添加 swagger 生成器设置
                settings.DocumentName = item.GroupId; //需要注意 配置这个后 AddOpenApiDocument services不能为null，否则会认为仅仅是为了获取名称，而不实际创建
                settings.Title = item.GroupName;
                // 手动设置版本，因为自动设置的版本不会刷新，以程序启动时为准
                settings.Version = DateHelper.GetDateString();

                settings.UseRouteNameAsOperationId = true;
                settings.UseHttpAttributeNameAsOperationId = true;
                settings.UseControllerSummaryAsTagDescription = true;
                settings.GenerateOriginalParameterNames = false;
                // Both processors are added per document, so every group gets the same path
                // lowercasing and enum descriptions.
                settings.OperationProcessors.Add(new ConvertPathFirstCharToLowerProcessor());
                settings.SchemaSettings.SchemaProcessors.Add(new EnumDescriptionSchemaProcessor());

                // 本地调试才能填写token
                if (config.ShowSwagger == ShowSwagger.LOCAL_DEBUG)
                {
                    // Declaring Authorization as an API key in the header lets the UI send
                    // whatever value is typed, such as a full bearer string.
                    settings.AddSecurity("Authorization", [], new OpenApiSecurityScheme()
                    {
                        Type = OpenApiSecuritySchemeType.ApiKey,
                        In = OpenApiSecurityApiKeyLocation.Header,
                        Name = "Authorization"
                    });
                    // Each extra header name gets its own scheme under the same name, so the UI
                    // shows one input per header.
                    if (heads != null)
                    {
                        foreach (var head in heads)
                        {
                            settings.AddSecurity(head, [], new OpenApiSecurityScheme()
                            {
                                Type = OpenApiSecuritySchemeType.ApiKey,
                                In = OpenApiSecurityApiKeyLocation.Header,
                                Name = head
                            });
                        }
                    }
                }
            });

        }
    }

    /// <summary>
    /// Swagger UI配置
    /// </summary>
    /// <param name="app"></param> 
    /// <param name="config"></param>
    public static void Apply(IApplicationBuilder app, SwaggerConfig config)
    {
        //只隐藏
        if (config.ShowSwagger == ShowSwagger.HIDE)
        {
            return;
        }

        //basic认证
        if (config.BasicAuth)
        {
            // For user "a" and password "b" this is the bytes of "Basic YTpi"; it is computed once
            // and reused for every request.
            var expected = Encoding.UTF8.GetBytes("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(config.BasicAuthUserName + ":" + config.BasicAuthPassword)));
            // Only the exact document paths registered below are guarded, compared without regard
            // to case.
            var documentPaths = config.SwaggerGroups.Select(x => "/" + x.GroupId + "/swagger.json").ToHashSet(StringComparer.OrdinalIgnoreCase);

            app.Use(async (ctx, next) =>
            {
                // A null path becomes "" and so never matches a document path.
                if (ctx.Request.Path.StartsWithSegments("/swagger") || documentPaths.Contains(ctx.Request.Path.Value ?? ""))
                {
                    var auth = Encoding.UTF8.GetBytes(ctx.Request.Headers.Authorization.ToString());
                    // FixedTimeEquals does not stop at the first differing byte, and it returns
                    // false when the lengths differ.
                    if (!System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(auth, expected))
                    {
                        // The challenge header makes browsers prompt for credentials; returning
                        // without calling next ends the request here.
                        ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"Swagger\"";
                        ctx.Response.StatusCode = 401;
                        return;
                    }
                }

                await next(ctx);
            });
        }

        // 配置每个Swagger组
        foreach (var item in config.SwaggerGroups)
        {
            // 注册 OpenAPI 文档及相关中间件
            app.UseOpenApi((settings) =>
            {
                settings.DocumentName = item.GroupId;
                // This path must match the one built for the UI routes below, or the UI cannot
                // load the document.
                settings.Path = $"/{item.GroupId}/swagger.json";
            });

        }

        //不配置UI
        if (config.ShowSwagger != ShowSwagger.ONLY_JSON)
        {
            // 注册 Swagger UI 中间件
            app.UseSwaggerUi(settings =>
            {
                settings.DocExpansion = "list";
                // Try-it-out is enabled only in the mode that also declared the header security
                // schemes.
                settings.EnableTryItOut = config.ShowSwagger == ShowSwagger.LOCAL_DEBUG;

                // Trimming slashes turns "/a/" into "a", giving "/a/v1/swagger.json" for group
                // "v1"; a null VirtualPath stays null and counts as empty.
                var virtualPath = config.VirtualPath?.Trim('/');
                foreach (var group in config.SwaggerGroups)
                {
                    // 本地客户端调试时，需要不带路径
                    var json = config.ShowSwagger == ShowSwagger.LOCAL_DEBUG || string.IsNullOrEmpty(virtualPath) ? "/" + group.GroupId + "/swagger.json" : $"/{virtualPath}/{group.GroupId}/swagger.json";
                    // Each group appears in the UI's document selector under its GroupId, not its
                    // GroupName.
                    settings.SwaggerRoutes.Add(new NSwag.AspNetCore.SwaggerUiRoute(group.GroupId, json));
                }


            });
        }

    }
}

/// <summary>
/// Every check in SwaggerHelper compares against a specific value, so members can be added without
/// relying on their order.
/// </summary>
public enum ShowSwagger
{
    /// <summary>
    /// 不展示文档
    /// </summary>
    HIDE,
    /// <summary>
    /// 只展示 json文档
    /// </summary>
    ONLY_JSON,
    /// <summary>
    /// 不支持调试 只有 swagger ui
    /// </summary>
    SHOW_UI,
    /// <summary>
    /// 本地调试 带调试功能
    /// </summary>
    LOCAL_DEBUG,
}
