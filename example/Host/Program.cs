// The start: a console program that does nanoCAD's part. It loads ZenteLixApp.dll as NETLOAD does,
// then runs the command names typed on standard input; prompts read their answers from the same input.
using System;
using System.IO;
using System.Reflection;
using NanoCadHost;

static class Program
{
    static void Main()
    {
        Host.Start();
        Host.Load(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenteLixApp.dll")));
        Host.RunCommandLine(Console.In);
    }
}
