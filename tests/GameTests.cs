using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in for Unity keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    float _time;

    public GameTests()
    {
        Application.Start(Scene.Build);
        At(0.02f);
    }

    void At(float time)
    {
        Application.Frame(_time = time);
    }

    [Fact]
    public void CreditsHoldTheFourNamesOnceEach()
    {
        string[] lines = GameObject.Find("Main Menu/Credits").GetComponent<Text>().text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "Alex Rowan", "Casey Morrow", "Jordan Ashby Vale", "Sam Tilden" }, lines.OrderBy(n => n));
    }
}
