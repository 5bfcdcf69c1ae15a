/*
 * Calls GameManager's colour rules and SaveLoadManager's loader directly after Start, without
 * playing the game. The rate tests sample a few scores with two best scores.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using static Play;

/// <summary>
/// Rules the game rests on: the colours of new rings and the saves' loader.
/// </summary>
public class RuleTests
{
    [Fact]
    public void RandomnessRateRisesWithScoreAndStartsHigherAfterAHighScore()
    {
        Start();
        int[] scores = { 0, 199, 200, 399, 400, 599, 600, 999, 1000 };
        // At these scores, with a best of 1999, the rate steps from 3 up to 7. With a best of 2000
        // it starts at 5 and is 8 from 200 on.
        Assert.Equal(new[] { 3, 3, 4, 4, 5, 5, 6, 6, 7 }, scores.Select(s => Game.DetermineRandomnessRate(s, 1999, 2000)));
        Assert.Equal(new[] { 5, 5, 8, 8, 8, 8, 8, 8, 8 }, scores.Select(s => Game.DetermineRandomnessRate(s, 2000, 2000)));
    }

    [Fact]
    public void InnerColouredRingsComeFromTheRatesColourPairs()
    {
        Start();
        // Each score gives its own inner colours, and in these sets a ring's inner and outer
        // colours never match.
        Assert.Equal("2:1 2:3 2:4 2:5", Pairs(0));
        Assert.Equal("4:1 4:2 4:3 4:5 5:1 5:2 5:3 5:4", Pairs(200));
        Assert.Equal("1:2 1:3 1:4 1:5 2:1 2:3 2:4 2:5 3:1 3:2 3:4 3:5", Pairs(400));
        Assert.Equal(25, Pairs(600).Split(' ').Length);
    }

    /// <summary>The inner:outer pairs drawn at the score; plain rings get any outer colour.</summary>
    static string Pairs(int score)
    {
        // A sorted set makes the joined text the same whatever order the 600 draws came in.
        SortedSet<string> pairs = new SortedSet<string>();
        for (int i = 0; i < 600; i++)
        {
            int[] colors = Game.DetermineRingObjectColors(score, 0, 2000);
            Assert.InRange(colors[1], 1, 5);
            // Plain rings, with inner 0, are checked only for their outer range.
            if (colors[0] != 0)
            {
                pairs.Add(colors[0] + ":" + colors[1]);
            }
        }
        return string.Join(" ", pairs);
    }

    [Fact]
    public void SavesLoadOnlyTheGamesOwnTypesAndPrimitives()
    {
        string dir = Start();
        Game.totalCoinCount = 123;
        SaveLoadManager.SetPlayerInfo();
        Game.totalCoinCount = 0;
        SaveLoadManager.GetPlayerInfo();
        Assert.Equal(123, Game.totalCoinCount);

#pragma warning disable SYSLIB0011
        using (FileStream stream = File.Create(Path.Combine(dir, "playerInfo.sav")))
        {
            new BinaryFormatter().Serialize(stream, new ArrayList { 1 });
        }
#pragma warning restore SYSLIB0011
        // ArrayList is neither one of the game's own types nor a primitive, so loading this file
        // throws.
        Assert.Throws<SerializationException>(() => SaveLoadManager.GetPlayerInfo());
    }
}
