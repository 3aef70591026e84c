// Stand-in for IIS's configuration mapping, for SetWebConfig: on Windows IIS maps the path the tool is
// given to the site's web.config. This launcher runs a tool in an AppDomain set up as the site's hosted
// application, the tool's first argument (the site's virtual path) mapped to the site folder, so that
// Mono's WebConfigurationManager opens and saves <site folder>/web.config.
// Usage: mono IisHost.exe <site folder> <tool.exe> [<virtual path> tool arguments...]
using System;
using System.IO;

static class IisHost
{
    static int Main(string[] args)
    {
        string site = Path.GetFullPath(args[0]);
        AppDomainSetup setup = new AppDomainSetup();
        setup.ApplicationBase = Path.GetDirectoryName(Path.GetFullPath(args[1]));
        AppDomain domain = AppDomain.CreateDomain("IisHost", null, setup);
        domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        domain.SetData(".appPath", site);
        domain.SetData(".appVPath", args.Length > 2 && args[2].StartsWith("/") ? args[2] : "/");
        string[] toolArgs = new string[args.Length - 2];
        Array.Copy(args, 2, toolArgs, 0, toolArgs.Length);
        int result = domain.ExecuteAssembly(Path.GetFullPath(args[1]), toolArgs);
        AppDomain.Unload(domain);
        return result;
    }
}
