// Stand-in for Ajax.NET: RegisterTypeForAjax registers on the page a client script object named after the
// type, with one function a method marked [AjaxMethod] (its arguments, then a callback that gets the result);
// AjaxHandler, mapped in web.config to ajax/*.ashx, invokes the method by reflection and answers JSON.
// A call: POST ajax/<type>,<assembly>.ashx?_method=<method> with the arguments as form fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace Ajax
{
    [AttributeUsage(AttributeTargets.Method)]
    public class AjaxMethodAttribute : Attribute
    {
    }

    public static class Utility
    {
        public static void RegisterTypeForAjax(Type type, Page page)
        {
            string url = page.ResolveUrl("~/ajax/" + type.FullName + "," + type.Assembly.GetName().Name + ".ashx");
            string script = "var " + type.Name + " = {\n";
            foreach (MethodInfo method in type.GetMethods())
            {
                if (!method.IsDefined(typeof(AjaxMethodAttribute), true)) continue;
                List<string> names = new List<string>(), fields = new List<string>();
                foreach (ParameterInfo parameter in method.GetParameters())
                {
                    names.Add(parameter.Name);
                    fields.Add("'" + parameter.Name + "=' + encodeURIComponent(" + parameter.Name + ")");
                }
                names.Add("callback");
                // The generated function always sends asynchronously and passes the callback the
                // parsed result itself. Ajax.NET's functions also run synchronously when no
                // callback is given, and they pass the callback a response object whose value
                // property holds the result.
                script += "    " + method.Name + ": function (" + string.Join(", ", names) + ") {\n"
                    + "        var request = new XMLHttpRequest();\n"
                    + "        request.open('POST', '" + url + "?_method=" + method.Name + "', true);\n"
                    + "        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');\n"
                    + "        request.onload = function () { callback(JSON.parse(request.responseText)); };\n"
                    + "        request.send(" + (fields.Count == 0 ? "''" : string.Join(" + '&' + ", fields)) + ");\n    },\n";
            }
            page.ClientScript.RegisterClientScriptBlock(type, "Ajax", script + "};", true);
        }
    }

    public class AjaxHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            Type type = Type.GetType(Path.GetFileNameWithoutExtension(context.Request.FilePath), true);
            MethodInfo method = type.GetMethod(context.Request.QueryString["_method"]);
            if (method == null || !method.IsDefined(typeof(AjaxMethodAttribute), true))
                throw new HttpException(404, "No Ajax method " + context.Request.QueryString["_method"]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                arguments[i] = Convert.ChangeType(context.Request.Form[parameters[i].Name], parameters[i].ParameterType);
            object result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), arguments);
            context.Response.ContentType = "application/json";
            context.Response.Write(new JavaScriptSerializer().Serialize(result));
        }
    }
}
