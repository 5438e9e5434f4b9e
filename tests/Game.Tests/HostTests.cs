/*
 * Boots from the loading scene with the tutorial left on and checks that Main holds all nine named
 * plots.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HostTests
{
    [Fact]
    public void BootsLoadingIntoMainWithNinePlots()
    {
        Play.Start(skipTutorial: false);
        string[] crops = { "Carrots", "Cows", "Pigs", "Strawberries", "Blueberries", "Corn", "Potatoes", "Chicken", "Raspberries" };
        Assert.All(crops, c => Assert.NotNull(GameObject.Find("Plot_" + c)));
        Assert.Equal(9, Play.Get<GameService>().Plots.Count);
        Assert.Empty(Play.Exceptions);
    }
}
