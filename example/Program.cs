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
    string nowView = scene.View();
    string nowPose = scene.Pose();
    if (nowView != view || nowPose != pose)
    {
        Console.WriteLine("-- frame " + frame);
    }
    if (nowView != view)
    {
        Console.WriteLine(view = nowView);
    }
    if (nowPose != pose)
    {
        Console.WriteLine(pose = nowPose);
    }
}
