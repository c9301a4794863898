using System.Collections.Generic;

namespace GarsaNex.Util.Swagger;

public class SwaggerConfig
{
    /// <summary>
    /// 虚拟路径  如 /a 这样 自动代理 /a/swagger/index.html /a/swagger/xxx/swagger.json
    /// 这个可以带参数  如 /{env}/test1 这样  则代理 /{env}/test1/swagger/index.html /{env}/test1/swagger/xxx/swagger.json
    /// </summary>
    public string VirtualPath { get; set; } = "";

    /// <summary>
    /// Defaults to HIDE, the first member, so nothing is served unless set.
    /// </summary>
    public ShowSwagger ShowSwagger { get; set; }

    public List<SwaggerGroupItem> SwaggerGroups { get; set; } = new List<SwaggerGroupItem>();


    /// <summary>
    /// Apply checks these credentials on UI and document requests.
    /// </summary>
    public bool BasicAuth { get; set; } = false;
    public string BasicAuthUserName { get; set; } = "";
    public string BasicAuthPassword { get; set; } = "";
}
