// Starts the scene and plays the engine: one input line a frame, printing what the headset shows
// whenever it changes. `dotnet run --project example -- MoveObjects` runs the older MoveObjects alone.
using System;
using UnityEngine;

var quit = false;
Application.quitting += () => quit = true;
var scene = new Scene(args.Length > 0 && args[0] == "MoveObjects");
string view = null;
string pose = null;
var frame = 0;
Print();
string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    frame++;
    scene.Frame(line);
    Print();
}
if (quit)
{
    Console.WriteLine("-- application quit");
}

void Print()
{
    if (scene.View() != view || scene.Pose() != pose)
    {
        Console.WriteLine("-- frame " + frame);
    }
    if (scene.View() != view)
    {
        Console.WriteLine(view = scene.View());
    }
    if (scene.Pose() != pose)
    {
        Console.WriteLine(pose = scene.Pose());
    }
}
