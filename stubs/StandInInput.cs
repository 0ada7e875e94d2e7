// The serial line as a device stand-in reads it: the program's bytes arrive raw on stdin (socat's
// far end of the pseudo-terminal) and gather in Pending; a silence longer than a frame gap drops an
// unfinished frame into Dropped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

internal static class StandInInput
{
    // A silence this long (ms) ends any partial frame, as the gap between RTU frames does.
    private const int FrameGapMs = 50;

    public static readonly List<byte> Pending = new List<byte>();
    public static readonly List<byte> Dropped = new List<byte>();

    /// <summary>Reads until stdin closes, calling processPending after each arrival; returns 0.</summary>
    public static int Run(Action processPending)
    {
        Stream input = Console.OpenStandardInput();
        byte[] chunk = new byte[1024];
        Stopwatch silence = Stopwatch.StartNew();
        while (true)
        {
            int count = input.Read(chunk, 0, chunk.Length);
            if (count <= 0)
            {
                return 0;
            }

            if (Pending.Count > 0 && silence.ElapsedMilliseconds > FrameGapMs)
            {
                Dropped.AddRange(Pending);
                Pending.Clear();
            }

            silence.Restart();
            for (int i = 0; i < count; i++)
            {
                Pending.Add(chunk[i]);
            }

            processPending();
        }
    }
}
