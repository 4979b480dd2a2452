<%@ WebHandler Language="C#" Class="Download" %>
using System.IO;
using System.Web;

// Sends a file of the Upload folder by name (Range requests resume), 1024 KB/s at most.
public class Download : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        string name = Path.GetFileName(context.Request.QueryString["name"] ?? "");
        if (!Caltenix.Web.Response.ResponseFile(name, context.Server.MapPath("~/Upload/" + name), 1024, true))
            context.Response.StatusCode = 404;
    }

    public bool IsReusable { get { return false; } }
}
