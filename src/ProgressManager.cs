/*
 * Holds every part of the progress in a static field, each an object of a nested data class whose
 * field initialisers are a new game's values. ToJson wraps the current objects in a Saved and
 * serializes them with System.Text.Json. Load and Reset both go through Apply, which replaces each
 * static field with the matching Saved object. A reference taken before Apply therefore keeps
 * pointing at an object that is no longer the live progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// The player's progress. Every value starts as a new game's; Load reads the saved file from
/// Application.persistentDataPath and MPLogin.Save writes it.
/// </summary>
public class ProgressManager
{
    /// <summary>
    /// Reset is the one instance member, so this object is how callers reach it.
    /// </summary>
    public static readonly ProgressManager instance = new ProgressManager();

    public static GameInfo game = new GameInfo();
    public static SettingsInfo settings = new SettingsInfo();
    public static PlayerAccount account = new PlayerAccount();
    public static StatisticsInfo statistics = new StatisticsInfo();
    public static LocalInfo locinfo = new LocalInfo();
    public static CarsProgress cars = new CarsProgress();
    /// <summary>
    /// Sized by NewCustomization, so each list has one unbought entry per value of the matching
    /// Cust enum.
    /// </summary>
    public static List<ItemProgress>[] cust = NewCustomization();
    public static List<AchivProgress> achivs = new List<AchivProgress>();
    public static OffersInfo offers = new OffersInfo();
    public static EnergyInfo gameEnergy = new EnergyInfo();
    public static ActiveProgress activeprog = new ActiveProgress();

    #region Data
    public class GameInfo
    {
        public bool isTutorialRace = true;
        public bool isTutorialShowResult = true;
        public bool isTutorialFirstStart = true;
        public bool isPremium;
        public bool isPremiumTime;
        public bool isDiscount;
        public bool canDiscount;
        /// <summary>
        /// A new game has 100 coins, 5 Tickets and level 1; each tutorial flag starts true.
        /// </summary>
        public int currency = 100;
        public int Tickets = 5;
        public int level = 1;
        public int exp;
        public int OldCrowns;
        public bool isFirstOpenProfile = true;
        public bool isFirstCurrencyCoinsOpen = true;
        public bool TrainingRace;
    }

    public class SettingsInfo
    {
        public bool isSound = true;
        public bool isMusic = true;
        public Vector2 Resolution;
        public string langCode = "en-US";
    }

    public class PlayerAccount
    {
        public string playerName = "Player";
        public string playerCountry = string.Empty;
        public string playerFBID = string.Empty;
        public bool FBisRewarded;
        public bool FBAvatarLoaded;
        public bool FBNameLoaded;
        public int realAvatarID = -1;
        public bool realAvatarSaved;
    }

    /// <summary>
    /// Every public field is shown in the profile, but for those it leaves out by name.
    /// </summary>
    public class StatisticsInfo
    {
        public int ID;
        public int Rank;
        public int XP;
        public bool isfirstplay = true;
        public int daysInGame;
        public int WinsLine;
        public int crown;
        public int retention;
        public int Friends_in_Game;
        public int Nitro_King;
        public int Total_Air_Time;
    }

    public class LocalInfo
    {
        public int playerID;
    }

    public class ItemProgress
    {
        public bool Buyed;
    }

    /// <summary>
    /// The cars by id; a new game owns car 0.
    /// </summary>
    public class CarsProgress
    {
        /// <summary>
        /// Starts with one bought entry, the car at id 0.
        /// </summary>
        public List<ItemProgress> list = new List<ItemProgress> { new ItemProgress { Buyed = true } };

        public ItemProgress this[int carID]
        {
            get
            {
                // Reading an id past the end grows the list with unbought entries, so the getter
                // changes the list and the next save keeps them. For example, with Count 1,
                // cars[3] adds three entries and returns the fourth. A negative id skips the loop
                // and the list indexer throws.
                while (list.Count <= carID)
                    list.Add(new ItemProgress());
                return list[carID];
            }
        }

        /// <summary>
        /// Counts bought entries, so a new game gives 1.
        /// </summary>
        public int CarsBuyed { get { return list.FindAll(c => c.Buyed).Count; } }
    }

    public class AchivProgress
    {
        public float progress;
        public bool popUpShow;
    }

    public class OffersInfo
    {
        public static readonly TimeSpan VideoCooldown = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan VideoTixCooldown = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan Offer1Duration = TimeSpan.FromHours(24);

        /// <summary>
        /// DateTime.MinValue stands for never, which TimeLeft reports as no time left.
        /// </summary>
        public DateTime LastVideoGeted = DateTime.MinValue;
        public DateTime LastVideoGetedTix = DateTime.MinValue;
        public DateTime Offer1Start = DateTime.MinValue;
        public int VideoCoinsLine;

        public string GetTimeToVideo() { return TimeLeft(LastVideoGeted, VideoCooldown); }

        public string GetTimeToVideoTix() { return TimeLeft(LastVideoGetedTix, VideoTixCooldown); }

        public string GetTimeOffer1() { return TimeLeft(Offer1Start, Offer1Duration); }

        /// <summary>
        /// start begins the special offer now when it is not running.
        /// </summary>
        public bool isOffer1Available(bool start)
        {
            // The string test works because TimeLeft clamps at zero. With start set and nothing
            // running, Offer1Start becomes now, and the second call reads "24:00:00", so the
            // result is true.
            if (start && GetTimeOffer1() == "00:00:00")
                Offer1Start = DateTime.UtcNow;
            return GetTimeOffer1() != "00:00:00";
        }

        static string TimeLeft(DateTime since, TimeSpan length)
        {
            TimeSpan left = since == DateTime.MinValue ? TimeSpan.Zero : since + length - DateTime.UtcNow;
            // Clamped, so a start long past gives "00:00:00" rather than a negative time.
            if (left < TimeSpan.Zero)
                left = TimeSpan.Zero;
            // Hours come from TotalHours, so a time over a day shows as 25 or more. Fractions of a
            // second are cut off: 0.4 s left already prints "00:00:00", and callers comparing to
            // that string treat it as over. For example, 23 h 30 m after the start of a 24 h
            // offer, this prints "00:30:00".
            return string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
        }
    }

    public class EnergyInfo
    {
        public int energy = 5;
        public bool notification;
    }

    public class ActiveProgress
    {
        public int activeCarID;
    }
    #endregion

    static List<ItemProgress>[] NewCustomization()
    {
        // Bodies, wheels and wings, indexed as Cust's enums.
        var res = new List<ItemProgress>[3];
        // Each count is how many values the enum declares, so a new game has a slot for every one.
        int[] counts = { Enum.GetValues(typeof(Cust.BodyKart)).Length, Enum.GetValues(typeof(Cust.WheelKart)).Length, Enum.GetValues(typeof(Cust.WingKart)).Length };
        for (int i = 0; i < res.Length; i++)
        {
            res[i] = new List<ItemProgress>();
            for (int j = 0; j < counts[i]; j++)
                res[i].Add(new ItemProgress());
        }
        return res;
    }

    /// <summary>
    /// Puts every value back to a new game's.
    /// </summary>
    public void Reset()
    {
        // Only the fields change; the file on disk keeps the old progress until MPLogin.Save next
        // writes it.
        Apply(new Saved());
    }

    #region Saving
    public static string FilePath { get { return Path.Combine(Application.persistentDataPath, "progress.json"); } }

    /// <summary>
    /// Every data class uses public fields, which System.Text.Json skips unless IncludeFields is
    /// set.
    /// </summary>
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>
    /// Deserialization overwrites only the keys the JSON holds, so a file lacking a key keeps this
    /// class's new-game initialiser for it.
    /// </summary>
    class Saved
    {
        public GameInfo game = new GameInfo();
        public SettingsInfo settings = new SettingsInfo();
        public PlayerAccount account = new PlayerAccount();
        public StatisticsInfo statistics = new StatisticsInfo();
        public LocalInfo locinfo = new LocalInfo();
        public CarsProgress cars = new CarsProgress();
        public List<ItemProgress>[] cust = NewCustomization();
        public List<AchivProgress> achivs = new List<AchivProgress>();
        public OffersInfo offers = new OffersInfo();
        public EnergyInfo gameEnergy = new EnergyInfo();
        public ActiveProgress activeprog = new ActiveProgress();
    }

    /// <summary>
    /// Swaps whole objects instead of copying values into the existing ones.
    /// </summary>
    static void Apply(Saved s)
    {
        game = s.game;
        settings = s.settings;
        account = s.account;
        statistics = s.statistics;
        locinfo = s.locinfo;
        cars = s.cars;
        cust = s.cust;
        achivs = s.achivs;
        offers = s.offers;
        gameEnergy = s.gameEnergy;
        activeprog = s.activeprog;
    }

    public static string ToJson()
    {
        // Points at the live objects without copying them, which is enough because they are
        // serialized at once.
        return JsonSerializer.Serialize(new Saved
        {
            game = game, settings = settings, account = account, statistics = statistics, locinfo = locinfo, cars = cars,
            cust = cust, achivs = achivs, offers = offers, gameEnergy = gameEnergy, activeprog = activeprog
        }, options);
    }

    /// <summary>
    /// Reads the saved progress; with no file the game starts new.
    /// </summary>
    public static void Load()
    {
        // If the file is not valid JSON for Saved, Deserialize throws before Apply runs, so the
        // current values stay.
        Apply(File.Exists(FilePath) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(FilePath), options) : new Saved());
    }
    #endregion
}
