[System.Serializable]
public class MatchSetup
{
    public int matchScore;                      // Score after the move (a drop's 3 points included), before its matches.
    public bool matchThereIsGift;               // Was there a gift ready?
    public bool matchGiftOpened;                // Was the gift opened?
    public int matchGiftIndex;                  // Index of the opened gift.
    public int matchGiftScore;                  // Progress of the gift ring.
    public int matchTrashPrice;                 // Price of the trash can.
    public bool matchBrushWillBeUsed;           // Is the match started by the brush instead of a dropped ring?
    public int matchChainLength;                // Number of rounds of the chain.
    public int matchChainScore;                 // Score won by the chain.
    public int[,] matchSavedRing;               // Rings on the board: x, y, inner circle color, outer ring color.
    public int[,] matchSavedUpcomingRing;       // Upcoming rings: index, inner circle color, outer ring color.
    public int[] matchDroppedRing = new int[4]; // Dropped (or painted) ring: x, y, inner circle color, outer ring color (or color to paint).
}
