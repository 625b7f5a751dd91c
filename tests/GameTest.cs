// Runs the game as the example joins it: every static reset, the prefabs and scenes built, the lobby
// loaded; a test fails when an exception was logged in its frames.
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        foreach (var assembly in new[] { typeof(Engine).Assembly, typeof(App).Assembly, typeof(Host).Assembly })
            foreach (var type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
                if (type.TypeInitializer == null) continue;
                // Reflection will not run a type initializer twice; a call from IL does.
                var rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, type.Module, true);
                rerun.GetILGenerator().Emit(OpCodes.Call, type.TypeInitializer);
                rerun.GetILGenerator().Emit(OpCodes.Ret);
                rerun.Invoke(null, null);
            }
        PlayerPrefs.path = System.IO.Path.Combine(AppContext.BaseDirectory, "test.prefs");
        File.Delete(PlayerPrefs.path);
        Host.Start();
    }

    protected static void Run(params string[] lines)
    {
        foreach (var line in lines) Host.Run(line);
    }

    // What the game prints from here on; Dispose gives the console back.
    protected static StringWriter Log()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        return log;
    }

    protected static T Find<T>(string path) { return GameObject.Find(path).GetComponent<T>(); }

    public void Dispose()
    {
        Console.SetOut(console);
        Assert.Equal(0, Engine.exceptions);
    }
}
