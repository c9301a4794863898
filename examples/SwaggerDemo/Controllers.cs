/*
 * Sample controllers split into two Swagger groups through the ApiExplorerSettings group names,
 * plus an enum whose members have Description attributes on some members and not on others, so
 * generated schemas show both cases.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;

namespace SwaggerDemo;

[ApiController]
[ApiExplorerSettings(GroupName = "user")]
[Route("Api/Users")]
public class UserController : ControllerBase
{
    [HttpGet("GetById/{Id}")]
    public string GetById(int Id) => $"user {Id}";
}

[ApiController]
[ApiExplorerSettings(GroupName = "order")]
[Route("Api/Orders")]
public class OrderController : ControllerBase
{
    [HttpGet("ListByState")]
    public OrderState[] ListByState(OrderState state) => [state];
}

public enum OrderState
{
    [Description("待支付")]
    Unpaid = 1,
    [Description("已支付")]
    Paid = 2,
    Closed = 3,
}
