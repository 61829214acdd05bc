using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>One short test a job, through InputHandler as the example drives it.</summary>
public class JobTests
{
    [Fact]
    public void TheFirstRunShowsHelpAndLaterRunsTheMainMenu()
    {
        // FirstRun deletes the saved settings and saves the empty set, so this scene starts as a
        // first run.
        Assert.StartsWith("help shown:\n  HELP", Frames.FirstRun().View());
        // Saved to the file that a later run loads.
        Assert.Contains("firstrun=0", File.ReadAllLines("PlayerPrefs.txt"));
        // PlayerPrefs is not cleared this time, so the second scene reads the saved firstrun=0 and
        // opens on the main menu.
        Assert.StartsWith("help shown:\n  MAIN MENU", new Scene().View());
    }

    [Fact]
    public void MenusWrapConfirmAndBackOut()
    {
        var scene = Frames.MainMenu();
        // UpArrow on the first item wraps to the last item, Exit application.
        scene.Play("UpArrow");
        Assert.Contains("> - Exit application", scene.View());
        // The blank frame releases DownArrow, so the second DownArrow is a new key-down: from Exit
        // it wraps to the top, and the next press lands on Help.
        scene.Play("DownArrow", "", "DownArrow");
        Assert.Contains("> - Help >", scene.View());

        scene.Play("Return");
        Assert.StartsWith("help shown:\n  HELP", scene.View());
        scene.Play("Escape");
        Assert.Contains("> - Help >", scene.View());
        // The blank frame lets go of the earlier Escape; without it this Escape would still count
        // as held and not as a new press.
        scene.Play("", "Escape");
        Assert.StartsWith("dial:", scene.View());
        scene.Play("", "Escape");
        Assert.StartsWith("help shown:\n  MAIN MENU", scene.View());
    }

    [Fact]
    public void AMeasurementTakesSixteenPointsOfEachEye()
    {
        var scene = Frames.MainMenu();
        scene.Play("Return", "UpArrow", "", "LeftShift UpArrow", "DownArrow");
        Assert.StartsWith("dial: angle 22, segment 0 of 16, saved [................], left eye shown, right eye hidden", scene.View());

        // UpArrow stays held for eight frames, which is 0.8 s at Scene's 0.1 s step. Only the
        // first of these frames is a key-down, yet the dial ends 4 degrees higher, at 26.
        scene.Play(Enumerable.Repeat("UpArrow", 8).ToArray());
        Assert.StartsWith("dial: angle 26,", scene.View());
        // Held and then pressed again at each end of the range.
        scene.Play(Enumerable.Repeat("LeftShift UpArrow", 22).ToArray());
        Assert.StartsWith("dial: angle 180,", scene.View());
        // The blank frame releases the key so that UpArrow is a fresh press, and the dial still
        // stays at the 180 limit.
        scene.Play("", "UpArrow");
        Assert.StartsWith("dial: angle 180,", scene.View());
        scene.Play(Enumerable.Repeat("LeftShift DownArrow", 24).ToArray());
        Assert.StartsWith("dial: angle 2,", scene.View());
        scene.Play("", "DownArrow");
        Assert.StartsWith("dial: angle 2,", scene.View());
        scene.Play("Space");
        Assert.StartsWith("dial: angle 2, segment 0 of 16, saved [................]", scene.View());

        // Each saved point is a LeftShift UpArrow frame followed by a Space frame.
        scene.SavePoints(2);
        Assert.StartsWith("dial: angle 12, segment 2 of 16, saved [xx..............]", scene.View());
        scene.Play("Delete");
        Assert.StartsWith("dial: angle 17, segment 1 of 16, saved [x...............]", scene.View());

        // One point is left after Delete, and 15 more make 16, all segments of the left eye, so
        // the dial moves on to the right eye.
        scene.SavePoints(15);
        Assert.StartsWith("dial: angle 92, segment 0 of 16, saved [................], left eye hidden, right eye shown", scene.View());
        // The right eye's 16 points complete the entry and open the submit screen.
        scene.SavePoints(16);
        Assert.StartsWith("help shown:\n  SUBMIT ENTRY", scene.View());
    }

    [Fact]
    public void BackgroundBrightnessIsPreviewedKeptOrRestored()
    {
        var scene = Frames.MainMenu();
        scene.Play("DownArrow", "", "DownArrow", "Return", "", "DownArrow");
        Assert.Contains("> - Darker", scene.View());
        // While Darker is only highlighted, the background previews it; Escape then restores
        // #404040FF.
        Assert.EndsWith("background #202020FF, floor grid shown", scene.View());
        scene.Play("Escape");
        Assert.EndsWith("background #404040FF, floor grid shown", scene.View());

        scene.Play("", "Return", "UpArrow", "Return");
        Assert.Contains("> - Set background brightness >", scene.View());
        // The new Scene reads the same static PlayerPrefs, so a kept choice shows in the next
        // scene.
        Assert.EndsWith("background #808080FF, floor grid shown", new Scene().View());

        // A saved brightness past the options is highlighted and confirmed as the last one.
        PlayerPrefs.SetInt("background", 4);
        // No Save is needed, because the stub's PlayerPrefs holds its values in a static
        // dictionary that the new Scene reads directly.
        scene = new Scene();
        scene.Play("DownArrow", "", "DownArrow", "Return", "", "Return");
        Assert.EndsWith("background #000000FF, floor grid shown", scene.View());
    }

    [Fact]
    public void FloorGridVisibilityIsPreviewedKeptOrRestored()
    {
        var scene = Frames.MainMenu();
        scene.Play("DownArrow", "", "DownArrow", "", "DownArrow", "Return", "", "DownArrow");
        Assert.EndsWith("floor grid hidden", scene.View());
        scene.Play("Escape");
        Assert.EndsWith("floor grid shown", scene.View());

        scene.Play("", "Return", "", "DownArrow", "Return");
        Assert.EndsWith("floor grid hidden", scene.View());
        Assert.EndsWith("floor grid hidden", new Scene().View());
    }

    [Fact]
    public void SubmittingOnlineOpensTheOwnersLinkAndLogsIt()
    {
        // The server's URL is built from this port; FreePort only picks one that is unused at that
        // moment.
        var port = FreePort();
        // The key matches the placeholder the server defaults to, so the auth header the app sends
        // is accepted.
        var server = Serve(port, "YOUR_SUBMIT_KEY");
        try
        {
            // The server appends to entries.txt, so the file is deleted first and the check below
            // sees only this run's entry.
            File.Delete("entries.txt");
            var scene = Frames.MainMenu();
            scene.MeasureAll();
            // Output swaps Console.Out, where the stub's OpenURL prints the address, and captures
            // what the Return frame writes.
            var output = Frames.Output(() => scene.Play("Return"));

            var link = "https://127.0.0.1:" + port + "?id=";
            Assert.StartsWith("OpenURL: " + link, output);
            Assert.Contains("Owner's link", Frames.Log());
            Assert.Contains(link, Frames.Log());
            // FormUrlEncodedContent percent-encodes the commas in the posted values as %2C.
            Assert.Contains("values=22%2C42%2C62", File.ReadAllText("entries.txt"));
            // blur makes Scene.Frame send OnApplicationFocus(false).
            scene.Play("blur");
            Assert.Contains("Entry was successfully submitted.", scene.View());
        }
        finally
        {
            // Stopping the server and clearing the variable keeps later tests from posting to this
            // port.
            server.Stop();
            Environment.SetEnvironmentVariable("RESULTS_BASE_URL", null);
        }
    }

    [Fact]
    public void SubmittingOnlineAnswersServerErrorsNetworkErrorsAndRepeats()
    {
        var port = FreePort();
        // A different key gives the server a different expected header, so it answers "Invalid
        // key" as the body of a 200 response.
        var server = Serve(port, "another key");
        try
        {
            var scene = Frames.MainMenu();
            scene.MeasureAll();
            scene.Play("Return");
            Assert.Contains("Server responded with an error: Invalid key", scene.View());
            Assert.Contains("Error from server: Invalid key", Frames.Log());

            // With nothing listening, HttpClient throws HttpRequestException, and the stub turns
            // that into isNetworkError.
            server.Stop();
            // Rewriting the last value opens the Submit menu again.
            scene.Play("", "Return", "Space", "Return");
            Assert.Contains("There was a network error", scene.View());

            // A new server on the same port, now with the matching key.
            server = Serve(port, "YOUR_SUBMIT_KEY");
            scene.Play("", "Return", "Space", "Return");
            Assert.DoesNotContain("ERROR", scene.View());
            // The same round again after an accepted submission; the view then reports DUPLICATE.
            scene.Play("", "Return", "Space", "Return");
            Assert.Contains("DUPLICATE", scene.View());
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable("RESULTS_BASE_URL", null);
        }
    }

    [Fact]
    public void WritingOnlyToTheLogNeedsACompleteEntry()
    {
        var scene = Frames.MainMenu();
        // Six UpArrow taps, each after a releasing blank frame, walk up the main menu from the top
        // and wrap at the first item.
        scene.Play("UpArrow", "", "UpArrow", "", "UpArrow", "", "UpArrow", "", "UpArrow", "", "UpArrow", "Return", "", "DownArrow", "Return");
        Assert.Contains("INCOMPLETE ENTRY", scene.View());
        // Log returns null when no *_EntryLog.html file exists, so the incomplete entry wrote
        // nothing.
        Assert.Null(Frames.Log());

        scene = Frames.MainMenu();
        scene.MeasureAll();
        var output = Frames.Output(() => scene.Play("DownArrow", "Return"));

        Assert.Matches("^OpenURL: .*_EntryLog.html", output);
        Assert.Contains("{\"values\":\"22,42,62,82,32,52,72,92,27,37,47,57,67,77,87,97|102,", Frames.Log());
        // model and family are the stub's XRDevice.model and XRSettings.loadedDeviceName.
        Assert.Contains("\"model\":\"Stand-in headset\",\"family\":\"stand-in\",\"ipd\":6400,\"zoom\":1000}", Frames.Log());
    }

    [Fact]
    public void AnOpenedAddressIsNamedWhenFocusIsLost()
    {
        var scene = Frames.MainMenu();
        var output = Frames.Output(() => scene.Play("UpArrow", "", "UpArrow", "Return"));
        Assert.StartsWith("OpenURL: https://", output);
        scene.Play("blur");
        Assert.Contains("The app webpage has been opened in a browser", scene.View());
        scene.Play("focus");
        Assert.StartsWith("dial:", scene.View());

        output = Frames.Output(() => scene.Play("Escape", "", "UpArrow", "", "UpArrow", "", "UpArrow", "Return"));
        Assert.Matches("^OpenURL: .*_EntryLog.html", output);
        scene.Play("", "Escape", "blur");
        Assert.Contains("The entry log has been opened in a browser", scene.View());
        scene.Play("focus");
        Assert.StartsWith("help shown:\n  MAIN MENU", scene.View());
        scene.Play("blur");
        Assert.Contains("The application has lost focus", scene.View());
    }

    [Fact]
    public void ResetsClearTheSessionAndRestoreTheDefaults()
    {
        var scene = Frames.MainMenu();
        scene.Play("Return");
        scene.SavePoints(2);
        scene.Play("Escape", "");
        // Six DownArrow taps, each followed by a blank frame that releases the key.
        for (var i = 0; i < 6; i++)
        {
            scene.Play("DownArrow", "");
        }
        scene.Play("Return");
        Assert.StartsWith("dial: angle 7, segment 0 of 16, saved [................]", scene.View());
        scene.Play("LeftShift UpArrow");
        Assert.StartsWith("dial: angle 17,", scene.View());
        scene.SavePoints(9);

        scene.Play("Escape", "", "UpArrow", "", "UpArrow", "", "UpArrow", "", "UpArrow", "Return", "", "DownArrow", "Return");
        Assert.EndsWith("background #202020FF, floor grid shown", scene.View());
        for (var i = 0; i < 5; i++)
        {
            scene.Play("", "DownArrow");
        }
        scene.Play("Return");
        Assert.StartsWith("dial: angle 7, segment 0 of 8, saved [........]", scene.View());
        Assert.EndsWith("background #404040FF, floor grid shown", scene.View());
        // After the reset, a new scene opens on the help as on a first run.
        Assert.StartsWith("help shown:\n  HELP", new Scene().View());
    }

    [Fact]
    public void ExitApplicationQuits()
    {
        var scene = Frames.MainMenu();
        var quit = false;
        Action quitting = () => quit = true;
        // Application.quitting is static, so the handler is removed right after the frames;
        // otherwise it would stay subscribed for every later test.
        Application.quitting += quitting;
        scene.Play("UpArrow", "Return");
        Application.quitting -= quitting;
        Assert.True(quit);
    }

    [Fact]
    public void TheDialsHelpAndFloorFollowTheHead()
    {
        var scene = Frames.MainMenu();
        scene.Play("head 1 1.6 2 90");
        // Traced through the stub's GetLocalPosition: yaw 90 gives cos 0 and sin 1. The left eye's
        // side is -0.032, so its z is 2 - (-0.032) = 2.032 and its x stays 1; the right eye
        // mirrors this at z 1.968. The floor's scale of 10 matches the 10 by 10 bounds that Scene
        // gives the ground.
        Assert.Equal("pose: eyes at (1, 1.6, 2.032) and (1, 1.6, 1.968) turned (0, 90, 0); help at (1, 1.6, 2) turned (15, 90, 0); floor at (1, 0, 2), offset (-1, -2), scale (10, 10)", scene.Pose());

        scene.Play("head 1.2 1.6 2 110");
        // A 0.2 m step and a 20 degree turn leave the help where it was, while the larger move and
        // turn below bring it to the head.
        Assert.Contains("help at (1, 1.6, 2) turned (15, 90, 0)", scene.Pose());
        scene.Play("head 1.2 1.6 2.5 130");
        Assert.Contains("help at (1.2, 1.6, 2.5) turned (15, 130, 0)", scene.Pose());
        // Turning across north by 20 degrees keeps the help where it was.
        scene.Play("head 1.2 1.6 2.5 350", "head 1.2 1.6 2.5 10");
        Assert.Contains("help at (1.2, 1.6, 2.5) turned (15, 350, 0)", scene.Pose());
    }

    [Fact]
    public void MoveObjectsFollowsTheHeadAndShowsTheHelpInsteadOfTheDials()
    {
        var scene = new Scene(moveObjects: true);
        scene.Play("head 0.5 1.7 1 180");
        // With yaw 180, cos is -1, so the left eye's x is 0.5 + 0.032 = 0.532. sin is about 0, so
        // z stays 1, and Vector3.ToString rounds away the tiny remainder.
        Assert.Equal("pose: eyes at (0.532, 1.7, 1) and (0.468, 1.7, 1) turned (0, 180, 0); help at (0.5, 1.7, 1) turned (15, 180, 0); floor at (0.5, 0, 1), offset (-0.5, -1), scale (10, 10)", scene.Pose());
        Assert.StartsWith("dial:", scene.View());

        // The word is sent to the script by name, and true is its bool argument.
        scene.Play("ToggleHelpVisibility true");
        Assert.StartsWith("help shown:\nbackground", scene.View());
        scene.Play("ToggleHelpVisibility false");
        Assert.StartsWith("dial:", scene.View());
    }

    /// <summary>Starts the results server stand-in on the port and points the app at it.</summary>
    static ResultsServer Serve(int port, string key)
    {
        var server = new ResultsServer(port, key);
        // The constructor already starts listening, and Run only blocks until Stop, so it is moved
        // off the test's thread.
        Task.Run(server.Run);
        Environment.SetEnvironmentVariable("RESULTS_BASE_URL", "127.0.0.1:" + port);
        return server;
    }

    static int FreePort()
    {
        // Port 0 makes the OS choose a free port; the listener is stopped at once so that the
        // server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
