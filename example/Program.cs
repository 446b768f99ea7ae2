using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

// The engine's part for a run: builds the scene, points the game at the server host given as the
// first argument, runs frames in real time for the seconds given as the second, then prints the
// scene.
Scene.Build();
if (args.Length > 0)
    Master.URLOverride = args[0];
double seconds = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 5;
Stopwatch clock = Stopwatch.StartNew();
double last = 0;
while (clock.Elapsed.TotalSeconds < seconds)
{
    Thread.Sleep(16);
    double now = clock.Elapsed.TotalSeconds;
    Engine.RunFrame((float)(now - last));
    last = now;
}
Console.WriteLine("SCENE");
Console.WriteLine(Scene.Print());
