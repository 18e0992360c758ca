// Starts Studio as Unity would from its boot scene (see StudioBoot) and runs the player loop until the program
// quits; Ctrl+C stands for closing the window and runs the program's quit sequence. Arguments (e.g. -debug_mode)
// reach MainInitializer as the player's command line.
using System;
using System.IO;
using Example;
using UnityEngine;

string runFolder = Path.Combine(AppContext.BaseDirectory, "run");
using StudioBoot boot = StudioBoot.Start(runFolder);
Console.WriteLine($"Backend stand-in on {boot.Backend.BaseUrl}, update server stand-in on {boot.UpdateServer.BaseUrl}; data in {Application.persistentDataPath}");

bool closeRequested = false;
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    closeRequested = true;
};

bool quitAsked = false;
boot.RunUntil(() =>
{
    if (closeRequested && !quitAsked)
    {
        quitAsked = true;
        Application.Quit();
    }
    return Application.HasQuit;
}, TimeSpan.MaxValue);
