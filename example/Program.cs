// The start: does the host's part. It builds the scene as level 0 and runs frames in real time,
// taking one input line at a time until "quit" or the end of its input:
//   click        a mouse click
//   click PATH   clicks the Button that GameObject.Find(PATH) finds
//   q, 7, Alpha7 a letter, a digit of the number row or a KeyCode name presses that key
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

BlockingCollection<string> lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

Application.Start(Scene.Build);
Stopwatch clock = Stopwatch.StartNew();
while (!lines.IsCompleted)
{
    while (lines.TryTake(out string line))
    {
        line = line.Trim();
        string key = line.Length == 1 && char.IsDigit(line[0]) ? "Alpha" + line : line;
        if (line == "quit") return;
        if (line == "click") Input.Click();
        else if (line.StartsWith("click ")) GameObject.Find(line.Substring(6))?.GetComponent<Button>()?.onClick?.Invoke();
        else if (Enum.GetNames<KeyCode>().Contains(key, StringComparer.OrdinalIgnoreCase)) Input.Press(Enum.Parse<KeyCode>(key, true));
        else if (line != "") Console.WriteLine("Unknown input: " + line);
    }
    Application.Frame((float)clock.Elapsed.TotalSeconds);
    Thread.Sleep(15);
}
