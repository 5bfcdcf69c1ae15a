using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the example's host, each test in a save folder of its own.
/// </summary>
static class Play
{
    public static GameManager Game => GameManager.instance;

    /// <summary>Starts the game at MainScene's home screen, in a new save folder unless one is given.</summary>
    public static string Start(string dir = null, int seed = 1, int width = 1080, int height = 1920)
    {
        // Each test gets a fresh folder under the temp directory, so saves from one test never
        // reach another.
        dir = dir ?? Path.Combine(Path.GetTempPath(), "rings-tests", Guid.NewGuid().ToString("N"));
        Host.Start(dir, width, height, seed);
        return dir;
    }

    /// <summary>Starts a game of a player who has done the tutorial.</summary>
    public static string NewGame(string dir = null, int seed = 1)
    {
        dir = Start(dir, seed);
        // Set before pressing Play, so the press starts a game rather than the tutorial.
        GameController.instance.tutorialCompleted = true;
        Host.Button("Play");
        return dir;
    }

    /// <summary>Plays the tutorial's two drops from the home screen of a first start.</summary>
    public static void Tutorial()
    {
        Host.Button("Play");
        Host.Drag("NextRing_1", "Grid_2_1");
        Host.Drag("NextRing_1", "Grid_0_4");
    }

    /// <summary>Sets the board to the rings given as {x, y, inner colour, outer colour}.</summary>
    public static void Board(params int[][] rings)
    {
        // The loop walks a copy because removing a ring may change the list.
        foreach (RingObjectController ring in Game.ringsOnBoard.ToArray())
        {
            ring.RemoveRingObjectFromBoard();
            ring.DestroyRingObject();
        }
        Player.Frame();
        foreach (int[] r in rings)
        {
            Game.InstantiateRingObject(r[0], r[1], r[2], r[3]);
        }
    }

    /// <summary>Every cell but the free one filled so that no two neighbours share a colour.</summary>
    public static void FullBoardBut(int freeX, int freeY)
    {
        var rings = new System.Collections.Generic.List<int[]>();
        for (int x = 0; x < 5; x++)
            for (int y = 0; y < 5; y++)
                if (x != freeX || y != freeY)
                    rings.Add(new[] { x, y, 0, Colour(x, y) });
        Board(rings.ToArray());
    }

    /// <summary>
    /// Gives colours 1 to 5. Across a row the colour changes by 1 mod 5, and down a column by 2 mod
    /// 5, so neighbours always differ. For example, (0,0) is 1, (1,0) is 2 and (0,1) is 3.
    /// </summary>
    public static int Colour(int x, int y) => (x + 2 * y) % 5 + 1;

    /// <summary>Gives the next ring these colours.</summary>
    public static void Next(int inner, int outer)
    {
        // Index 1 is the ring that the drag from "NextRing_1" drops.
        RingObjectController ring = Game.nextRing[1].GetComponent<RingObjectController>();
        ring.innerCircleColor = inner;
        ring.outerRingColor = outer;
    }

    /// <summary>Outer colour of the ring in the cell, -1 for an empty cell.</summary>
    public static int Outer(int x, int y) => Game.ringsOnBoard2D[x, y] == null ? -1 : Game.ringsOnBoard2D[x, y].outerRingColor;

    /// <summary>Drops the last ring on a board full but one, with no gift to come: the game ends.</summary>
    public static void EndGame(int scoreBefore)
    {
        // With no gift, free or pending, a full board leaves nothing to play for.
        Game.giftBoxController.giftUnlockIsFree = false;
        Game.thereIsGift = false;
        Game.score = scoreBefore;
        FullBoardBut(4, 4);
        // Inner 0 makes a plain ring. Outer 3 matches neither neighbour of (4,4), since (3,4) is 2
        // and (4,3) is 1, so nothing clears and the board stays full.
        Next(0, 3);
        Host.Drag("NextRing_1", "Grid_4_4");
    }

    /// <summary>What the stand-ins print while the action runs.</summary>
    public static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a throwing action cannot leave later tests writing into this
            // buffer.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public static bool Saved(string dir, string file) => File.Exists(Path.Combine(dir, file));
}
