/*
 * Stores game state as BinaryFormatter files under Application.persistentDataPath: player
 * progress, the game in progress, and two match snapshots. Each save builds a serializable
 * snapshot whose constructor copies live values from the GameManager and GameController
 * singletons. Each load reads the snapshot back and writes its fields onto those singletons or
 * onto BestmatchPlayer, so those objects must exist whenever these methods run. Reads go through
 * SaveDataBinder, which limits the types the formatter may build. A missing file makes a load do
 * nothing, except GetPlayerInfo, which applies first-run defaults instead.
 */
using System.IO;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class SaveLoadManager{
    
    /// <summary>
    /// Snapshot of one unfinished game. Its constructor fills it entirely from
    /// GameManager.instance, so it can only be built while GameManager exists.
    /// </summary>
    [System.Serializable]
    public class GameData
    {
        public int score;

        /// <summary>
        /// The gift fields work as a pair: giftIndex applies when thereIsGift is true, and
        /// giftScore applies otherwise. The constructor and LoadGame each carry over only the field
        /// that applies.
        /// </summary>
        public bool thereIsGift;
        public bool giftOpened;
        public int giftIndex;
        public int giftScore;
        public int giftTotal;
        public int unlockGiftPrice;

        public int trashPrice;

        public int numberOfRingsOnBoard;
        /// <summary>
        /// One row per board ring, with columns x, y, inner color and outer color.
        /// </summary>
        public int[,] savedRing;
        /// <summary>
        /// Rows 1 to 3 hold the upcoming rings as slot index, inner color and outer color. Row 0
        /// stays all zeros.
        /// </summary>
        public int[,] savedUpcomingRing;        

        public GameData ()
        {            
            score = GameManager.instance.score;

            thereIsGift = GameManager.instance.thereIsGift;
            giftOpened = GameManager.instance.giftOpened;
            giftTotal = GameManager.instance.giftTotal;
            unlockGiftPrice = GameManager.instance.unlockGiftPrice;

            // While a gift is pending, giftScore is saved as 0.
            if (thereIsGift)
            {
                giftIndex = GameManager.instance.giftIndex;
                giftScore = 0;
            }
            else
            {
                giftScore = GameManager.instance.giftScore;
            }

            trashPrice = GameManager.instance.trashPrice;

            // The row count equals ringsOnBoard.Count at save time, and LoadGame reads it back to
            // size its copy. For example, 7 rings on the board give a 7 × 4 array.
            numberOfRingsOnBoard = GameManager.instance.ringsOnBoard.Count;
            savedRing = new int[numberOfRingsOnBoard, 4];
            for (int i = 0; i < numberOfRingsOnBoard; i++)
            {
                savedRing[i, 0] = GameManager.instance.ringsOnBoard[i].xCoord; 
                savedRing[i, 1] = GameManager.instance.ringsOnBoard[i].yCoord; 
                savedRing[i, 2] = GameManager.instance.ringsOnBoard[i].innerCircleColor; 
                savedRing[i, 3] = GameManager.instance.ringsOnBoard[i].outerRingColor; 
            }

            savedUpcomingRing = new int[4, 3];
            // Slot 0 of nextRing is skipped. Slots 1 to 3 must each carry a RingObjectController.
            for (int i = 1; i < 4; i++)
            {
                RingObjectController script = GameManager.instance.nextRing[i].GetComponent<RingObjectController>();
                savedUpcomingRing[i, 0] = i;
                savedUpcomingRing[i, 1] = script.innerCircleColor;
                savedUpcomingRing[i, 2] = script.outerRingColor;
            }
        }
    }

    /// <summary>
    /// The initializers match the defaults in GetPlayerInfo, but the constructor overwrites all
    /// twelve fields from the live managers. BinaryFormatter runs neither the initializers nor the
    /// constructor when reading, so loaded values come only from the file.
    /// </summary>
    [System.Serializable]
    public class PlayerInfo
    {
        public int totalCoinCount = 500;
        public int maximumScore;
        public int allTimeBestMatchCount = 2;
        public int allTimeBestMatchChainScore;
        public bool tutorialCompleted;
        public bool firstGame = true;
        public bool showAds = true;
        public bool doubleCoins;
        public bool firstGift = true;
        public bool secondGift;
        public bool giftUnlockIsFree = true;
        public bool trashTutorialIsOn = true;

        public PlayerInfo ()
        {
            totalCoinCount = GameManager.instance.totalCoinCount;
            maximumScore = GameManager.instance.maximumScore;
            allTimeBestMatchCount = GameManager.instance.allTimeBestMatchCount;
            allTimeBestMatchChainScore = GameManager.instance.allTimeBestMatchChainScore;
            tutorialCompleted = GameController.instance.tutorialCompleted;
            firstGame = GameController.instance.firstGame;
            showAds = GameManager.instance.showAds;
            doubleCoins = GameManager.instance.doubleCoins;
            firstGift = GameManager.instance.giftBoxController.firstGift;
            secondGift = GameManager.instance.giftBoxController.secondGift;
            giftUnlockIsFree = GameManager.instance.giftBoxController.giftUnlockIsFree;
            trashTutorialIsOn = GameManager.instance.trashController.trashTutorialIsOn;
        }
    }

    /// <summary>
    /// Consulted for every type named in a stream being read. The type is resolved from its name
    /// and assembly, and a type that is not found or not allowed makes BindToType throw
    /// SerializationException, which aborts the Deserialize call.
    /// </summary>
    private sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // This overload of Type.GetType returns null instead of throwing when the name cannot
            // be resolved, so an unknown type falls through to the exception.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type != null && IsAllowed(type))
            {
                return type;
            }
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }

        /// <summary>
        /// Arrays are judged by their element type, recursing through nested arrays; for example,
        /// int[,] reduces to int. Types from this code's own assembly pass. From the core library,
        /// only primitives, string and types in System.Collections.Generic pass, so a struct such
        /// as decimal is rejected because it is not primitive.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.Assembly == typeof(SaveLoadManager).Assembly)
            {
                return true;
            }
            return type.Assembly == typeof(object).Assembly
                && (type.IsPrimitive || type == typeof(string) || type.Namespace == "System.Collections.Generic");
        }
    }
        
    /// <summary>
    /// FileMode.Create truncates any existing file, so each save fully replaces the previous one.
    /// </summary>
    public static void SetPlayerInfo()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(Application.persistentDataPath + "/playerInfo.sav", FileMode.Create);

        PlayerInfo playerInfo = new PlayerInfo();
        formatter.Serialize(stream, playerInfo);
        stream.Close();
    }

    /// <summary>
    /// Without a file, first-run defaults go straight into the managers and nothing is written to
    /// disk.
    /// </summary>
    public static void GetPlayerInfo()
    {
        if (File.Exists(Application.persistentDataPath + "/playerInfo.sav"))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveDataBinder();
            using FileStream stream = new FileStream(Application.persistentDataPath + "/playerInfo.sav", FileMode.Open);

            PlayerInfo playerInfo = formatter.Deserialize(stream) as PlayerInfo;
            stream.Close();

            GameManager.instance.totalCoinCount = playerInfo.totalCoinCount;            
            GameManager.instance.maximumScore = playerInfo.maximumScore;
            GameManager.instance.allTimeBestMatchCount = playerInfo.allTimeBestMatchCount;
            GameManager.instance.allTimeBestMatchChainScore = playerInfo.allTimeBestMatchChainScore;
            GameController.instance.tutorialCompleted = playerInfo.tutorialCompleted;
            GameController.instance.firstGame = playerInfo.firstGame;
            GameManager.instance.showAds = playerInfo.showAds;
            GameManager.instance.doubleCoins = playerInfo.doubleCoins;
            GameManager.instance.giftBoxController.firstGift = playerInfo.firstGift;
            GameManager.instance.giftBoxController.secondGift = playerInfo.secondGift;
            GameManager.instance.giftBoxController.giftUnlockIsFree = playerInfo.giftUnlockIsFree;
            GameManager.instance.trashController.trashTutorialIsOn = playerInfo.trashTutorialIsOn;
        }
        else
        {
            // The first-run defaults are 500 coins, a best match count of 2, tutorial not done,
            // first game true and ads shown.
            GameManager.instance.totalCoinCount = 500;
            GameManager.instance.maximumScore = 0;
            GameManager.instance.allTimeBestMatchCount = 2;
            GameManager.instance.allTimeBestMatchChainScore = 0;
            GameController.instance.tutorialCompleted = false;
            GameController.instance.firstGame = true;
            GameManager.instance.showAds = true;
            GameManager.instance.doubleCoins = false;
            GameManager.instance.giftBoxController.firstGift = true;
            GameManager.instance.giftBoxController.secondGift = false;
            GameManager.instance.giftBoxController.giftUnlockIsFree = true;
            GameManager.instance.trashController.trashTutorialIsOn = true;
        }
    }

    /// <summary>
    /// Writes only while a game is running and has not ended. This method never deletes game.sav;
    /// only ClearGameData does.
    /// </summary>
    public static void SaveGame()
    {
        if (GameController.instance.gameInProgress && !GameManager.instance.gameEnded)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(Application.persistentDataPath + "/game.sav", FileMode.Create);

            GameData gameData = new GameData();
            formatter.Serialize(stream, gameData);
            stream.Close();
        }
    }

    /// <summary>
    /// Copies every stored field into GameManager first, and calls LoadSavedGame only after that.
    /// </summary>
    public static void LoadGame()
    {
        if (File.Exists(Application.persistentDataPath + "/game.sav"))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveDataBinder();
            using FileStream stream = new FileStream(Application.persistentDataPath + "/game.sav", FileMode.Open);

            GameData gameData = formatter.Deserialize(stream) as GameData;
            stream.Close();

            GameManager.instance.score = gameData.score;

            GameManager.instance.thereIsGift = gameData.thereIsGift;
            GameManager.instance.giftOpened = gameData.giftOpened;
            GameManager.instance.giftTotal = gameData.giftTotal;
            GameManager.instance.unlockGiftPrice = gameData.unlockGiftPrice;

            // Only one of giftIndex and giftScore is restored, and the other keeps whatever value
            // it held before.
            if (gameData.thereIsGift)
            {
                GameManager.instance.giftIndex = gameData.giftIndex;
            }
            else
            {
                GameManager.instance.giftScore = gameData.giftScore;
            }

            GameManager.instance.trashPrice = gameData.trashPrice;

            // The array is sized from the stored count, so the row loop matches the array GameData
            // wrote.
            GameManager.instance.savedRing = new int[gameData.numberOfRingsOnBoard, 4];
            for (int i = 0; i < gameData.numberOfRingsOnBoard; i++)
            {
                GameManager.instance.savedRing[i, 0] = gameData.savedRing[i, 0];
                GameManager.instance.savedRing[i, 1] = gameData.savedRing[i, 1];
                GameManager.instance.savedRing[i, 2] = gameData.savedRing[i, 2];
                GameManager.instance.savedRing[i, 3] = gameData.savedRing[i, 3];
            }

            GameManager.instance.savedUpcomingRing = new int[4, 3];
            // Row 0 stays at zeros, just as it was saved.
            for (int i = 1; i < 4; i++)
            {
                GameManager.instance.savedUpcomingRing[i, 0] = gameData.savedUpcomingRing[i, 0];
                GameManager.instance.savedUpcomingRing[i, 1] = gameData.savedUpcomingRing[i, 1];
                GameManager.instance.savedUpcomingRing[i, 2] = gameData.savedUpcomingRing[i, 2];
            }
            
            GameManager.instance.LoadSavedGame();            
        }
    }

    /// <summary>
    /// Serializes GameManager.bestMatchSetup as it is, which requires MatchSetup to be marked
    /// serializable.
    /// </summary>
    public static void SaveBestMatchSetup()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(Application.persistentDataPath + "/bestMatch.sav", FileMode.Create);

        MatchSetup matchSetup = GameManager.instance.bestMatchSetup;
        formatter.Serialize(stream, matchSetup);
        stream.Close();
    }

    /// <summary>
    /// Restores into BestmatchPlayer instead of GameManager. The number of ring rows comes from
    /// GetLength(0) of the stored array.
    /// </summary>
    public static void LoadBestMatchSetup()
    {
        if (File.Exists(Application.persistentDataPath + "/bestMatch.sav"))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveDataBinder();
            using FileStream stream = new FileStream(Application.persistentDataPath + "/bestMatch.sav", FileMode.Open);

            MatchSetup matchSetup = formatter.Deserialize(stream) as MatchSetup;
            stream.Close();

            BestmatchPlayer.instance.score = matchSetup.matchScore;

            BestmatchPlayer.instance.thereIsGift = matchSetup.matchThereIsGift;
            BestmatchPlayer.instance.giftOpened = matchSetup.matchGiftOpened;
            BestmatchPlayer.instance.brushWillBeUsed = matchSetup.matchBrushWillBeUsed;
            BestmatchPlayer.instance.matchChainLength = matchSetup.matchChainLength;
            BestmatchPlayer.instance.matchChainScore = matchSetup.matchChainScore;

            if (matchSetup.matchThereIsGift)
            {
                BestmatchPlayer.instance.giftIndex = matchSetup.matchGiftIndex;
            }
            else
            {
                BestmatchPlayer.instance.giftScore = matchSetup.matchGiftScore;
            }

            BestmatchPlayer.instance.trashPrice = matchSetup.matchTrashPrice;

            BestmatchPlayer.instance.savedRing = new int[matchSetup.matchSavedRing.GetLength(0), 4];
            for (int i = 0; i < matchSetup.matchSavedRing.GetLength(0); i++)
            {
                BestmatchPlayer.instance.savedRing[i, 0] = matchSetup.matchSavedRing[i, 0];
                BestmatchPlayer.instance.savedRing[i, 1] = matchSetup.matchSavedRing[i, 1];
                BestmatchPlayer.instance.savedRing[i, 2] = matchSetup.matchSavedRing[i, 2];
                BestmatchPlayer.instance.savedRing[i, 3] = matchSetup.matchSavedRing[i, 3];
            }

            BestmatchPlayer.instance.savedUpcomingRing = new int[4, 3];
            for (int i = 1; i < 4; i++)
            {
                BestmatchPlayer.instance.savedUpcomingRing[i, 0] = matchSetup.matchSavedUpcomingRing[i, 0];
                BestmatchPlayer.instance.savedUpcomingRing[i, 1] = matchSetup.matchSavedUpcomingRing[i, 1];
                BestmatchPlayer.instance.savedUpcomingRing[i, 2] = matchSetup.matchSavedUpcomingRing[i, 2];
            }

            // The dropped ring is a four-value record, copied one element at a time.
            BestmatchPlayer.instance.savedDroppedRing = new int[4];
            BestmatchPlayer.instance.savedDroppedRing[0] = matchSetup.matchDroppedRing[0];
            BestmatchPlayer.instance.savedDroppedRing[1] = matchSetup.matchDroppedRing[1];
            BestmatchPlayer.instance.savedDroppedRing[2] = matchSetup.matchDroppedRing[2];
            BestmatchPlayer.instance.savedDroppedRing[3] = matchSetup.matchDroppedRing[3];

            // Called only after every field above has been copied.
            BestmatchPlayer.instance.LoadBestMatchSetup();
        }
    }

    /// <summary>
    /// Writes the same bestMatchSetup object as SaveBestMatchSetup, but to allTimeBestMatch.sav.
    /// Which snapshot each file holds depends on when each method is called.
    /// </summary>
    public static void SaveAllTimeBestMatchSetup()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(Application.persistentDataPath + "/allTimeBestMatch.sav", FileMode.Create);

        MatchSetup matchSetup = GameManager.instance.bestMatchSetup;
        formatter.Serialize(stream, matchSetup);
        stream.Close();
    }

    /// <summary>
    /// Follows the same steps as LoadBestMatchSetup but reads allTimeBestMatch.sav, and ends in the
    /// same BestmatchPlayer.LoadBestMatchSetup call.
    /// </summary>
    public static void LoadAllTimeBestMatchSetup()
    {
        if (File.Exists(Application.persistentDataPath + "/allTimeBestMatch.sav"))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveDataBinder();
            using FileStream stream = new FileStream(Application.persistentDataPath + "/allTimeBestMatch.sav", FileMode.Open);

            MatchSetup matchSetup = formatter.Deserialize(stream) as MatchSetup;
            stream.Close();

            BestmatchPlayer.instance.score = matchSetup.matchScore;

            BestmatchPlayer.instance.thereIsGift = matchSetup.matchThereIsGift;
            BestmatchPlayer.instance.giftOpened = matchSetup.matchGiftOpened;
            BestmatchPlayer.instance.brushWillBeUsed = matchSetup.matchBrushWillBeUsed;
            BestmatchPlayer.instance.matchChainLength = matchSetup.matchChainLength;
            BestmatchPlayer.instance.matchChainScore = matchSetup.matchChainScore;

            if (matchSetup.matchThereIsGift)
            {
                BestmatchPlayer.instance.giftIndex = matchSetup.matchGiftIndex;
            }
            else
            {
                BestmatchPlayer.instance.giftScore = matchSetup.matchGiftScore;
            }

            BestmatchPlayer.instance.trashPrice = matchSetup.matchTrashPrice;

            BestmatchPlayer.instance.savedRing = new int[matchSetup.matchSavedRing.GetLength(0), 4];
            for (int i = 0; i < matchSetup.matchSavedRing.GetLength(0); i++)
            {
                BestmatchPlayer.instance.savedRing[i, 0] = matchSetup.matchSavedRing[i, 0];
                BestmatchPlayer.instance.savedRing[i, 1] = matchSetup.matchSavedRing[i, 1];
                BestmatchPlayer.instance.savedRing[i, 2] = matchSetup.matchSavedRing[i, 2];
                BestmatchPlayer.instance.savedRing[i, 3] = matchSetup.matchSavedRing[i, 3];
            }

            BestmatchPlayer.instance.savedUpcomingRing = new int[4, 3];
            for (int i = 1; i < 4; i++)
            {
                BestmatchPlayer.instance.savedUpcomingRing[i, 0] = matchSetup.matchSavedUpcomingRing[i, 0];
                BestmatchPlayer.instance.savedUpcomingRing[i, 1] = matchSetup.matchSavedUpcomingRing[i, 1];
                BestmatchPlayer.instance.savedUpcomingRing[i, 2] = matchSetup.matchSavedUpcomingRing[i, 2];
            }

            BestmatchPlayer.instance.savedDroppedRing = new int[4];
            BestmatchPlayer.instance.savedDroppedRing[0] = matchSetup.matchDroppedRing[0];
            BestmatchPlayer.instance.savedDroppedRing[1] = matchSetup.matchDroppedRing[1];
            BestmatchPlayer.instance.savedDroppedRing[2] = matchSetup.matchDroppedRing[2];
            BestmatchPlayer.instance.savedDroppedRing[3] = matchSetup.matchDroppedRing[3];

            BestmatchPlayer.instance.LoadBestMatchSetup();
        }
    }

    /// <summary>
    /// With game.sav removed, LoadGame finds nothing to restore.
    /// </summary>
    public static void ClearGameData ()
    {
        if (File.Exists(Application.persistentDataPath + "/game.sav"))
        {
            File.Delete(Application.persistentDataPath + "/game.sav");
        }
    }

    /// <summary>
    /// With playerInfo.sav removed, the next GetPlayerInfo falls back to first-run defaults.
    /// </summary>
    public static void ClearPlayerData ()
    {
        if (File.Exists(Application.persistentDataPath + "/playerInfo.sav"))
        {
            File.Delete(Application.persistentDataPath + "/playerInfo.sav");
        }
    }

    /// <summary>
    /// With the file removed, LoadBestMatchSetup leaves BestmatchPlayer untouched.
    /// </summary>
    public static void ClearBestMatchData ()
    {
        if (File.Exists(Application.persistentDataPath + "/bestMatch.sav"))
        {
            File.Delete(Application.persistentDataPath + "/bestMatch.sav");
        }
    }

    public static void ClearAllTimeBestMatchData ()
    {
        if (File.Exists(Application.persistentDataPath + "/allTimeBestMatch.sav"))
        {
            File.Delete(Application.persistentDataPath + "/allTimeBestMatch.sav");
        }
    }
}
