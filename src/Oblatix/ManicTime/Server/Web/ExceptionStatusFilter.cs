using System.ComponentModel.DataAnnotations;
using System.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// Answers SecurityException with 403, NotFoundException with 404 and validation errors with 400.
/// </summary>
public class ExceptionStatusFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        int? status = context.Exception switch
        {
            SecurityException => StatusCodes.Status403Forbidden,
            NotFoundException => StatusCodes.Status404NotFound,
            ValidationException or OperationValidationException => StatusCodes.Status400BadRequest,
            _ => null
        };

        if (status != null)
        {
            context.Result = new ObjectResult(new { error = context.Exception.Message }) { StatusCode = status };
            context.ExceptionHandled = true;
        }
    }
}
