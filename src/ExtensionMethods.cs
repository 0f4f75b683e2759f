/*
 * Static helper class that supplies Unity extension methods, lazily created copies of
 * configuration assets from Resources, lookups over car and level tables, and avatar storage. Each
 * constants property loads its asset by a fixed Resources path on first access and caches it in a
 * private static field, and the lookup methods below read through those properties. Most tables
 * are scanned linearly, and the fallback value when nothing matches differs from method to method.
 * The two avatar methods share state: ProgressManager.account.realAvatarID, the realAvatarSaved
 * flag and the file avatar.png in Application.persistentDataPath.
 */
using UnityEngine;
using System;
using System.IO;

public static class ExtensionMethods {

    /// <summary>
    /// Cache for the font returned for the four language codes checked in GetFont; filled on the
    /// first call.
    /// </summary>
    private static Font Uniq;
    /// <summary>
    /// Both fonts are checked on every call and loaded only while their field is still null; if an
    /// asset is missing or is not a Font, the "as" cast leaves null and the load is retried on the
    /// next call. The four listed langCode values get Uniq; any other code, including an unknown
    /// one, gets ForAll.
    /// </summary>
    public static Font GetFont()
    {
        if (ForAll == null)
        {
            ForAll = Resources.Load("Cleanvertising-Black") as Font;
        }

        if (Uniq == null)
        {
            Uniq = Resources.Load("Arialuni") as Font;          
        }

        if (ProgressManager.settings.langCode == "ja-JP" || ProgressManager.settings.langCode == "zh-CN"
            || ProgressManager.settings.langCode == "zh-CHT" || ProgressManager.settings.langCode == "ko-KR")
        {
            return Uniq;
        }

        return ForAll;
    }

    /// <summary>
    /// Cache for the font returned for all other language codes; a static field can be declared
    /// after GetFont, which reads it.
    /// </summary>
    static Font ForAll = null;

    /// <summary>
    /// Sets the tag on the object itself first, then recurses depth-first into every child, so the
    /// whole hierarchy ends up with the same tag. Unity throws if tagName is not defined in the
    /// project's tag list.
    /// </summary>
    public static void SetTagRecursively(this GameObject gameObj, string tagName) {

        gameObj.tag = tagName;
        foreach (Transform child in gameObj.transform) 
        {
            child.gameObject.SetTagRecursively(tagName);
        }
    }

    /// <summary>
    /// The int overload of Random.Range excludes its maximum, so the index string is in 0..Count-1
    /// of the default avatar list.
    /// </summary>
    public static string DefaultIco { get { return UnityEngine.Random.Range(0, DefaultIcons.Avatars.Count).ToString(); } }
    public static string DefaultName { get 
        { 
            string res = "Default";
            // Range(0, 10) yields 0..9 and every value has a case, so "Default" is only the
            // initial value and is never returned.
            int radInt = UnityEngine.Random.Range(0, 10);
            switch (radInt)
            {
                case 0:
                    res = "Juan"; break;
                case 1:
                    res = "Craig"; break;
                case 2:
                    res = "Liza"; break;
                case 3:
                    res = "Karl"; break;
                case 4:
                    res = "Tim"; break;
                case 5:
                    res = "Alex"; break;
                case 6:
                    res = "Jack"; break;
                case 7:
                    res = "John"; break;
                case 8:
                    res = "Ted"; break;
                case 9:
                    res = "Paul"; break;
            }

            return res;
        } 
    }

    public static int GetCarComplexity { get 
        {
            int res = 0;
            // Scales the active car's power into a percentage of the configured power range using
            // integer division, for example Min 100, Max 300, Power 250 gives (150*100)/200 = 75.
            // Powers outside the range give values below 0 or above 100, and equal Min and Max
            // throw DivideByZeroException. activeCarID is used as a list index here, not matched
            // against CarInfo.ID.
            res = ((CarsConstants.CarsInfo[ProgressManager.activeprog.activeCarID].Power - GameConstants.MinCarPower) * 100) / (GameConstants.MaxCarPower - GameConstants.MinCarPower);
            return res;
        }
    }
    /// <summary>
    /// The loop keeps going after a match, so the last entry with that ID wins; 0 is returned when
    /// no ID matches.
    /// </summary>
    public static int GetCarPower(int carId)
    {
        int res = 0;
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].ID == carId)
            {
                res = CarsConstants.CarsInfo[i].Power;
            }
        }

        return res;
    }

    public static void SetPositionX(this Transform t, float newX)
    {
        t.position = new Vector3(newX, t.position.y, t.position.z);
    }

    public static string ConvertToMinutes(float sec)
    {
        // Seconds are turned into whole milliseconds and then into ticks, and the DateTime holds
        // that span counted from year one. For example, 75.5 gives "01:15.500". The mm format
        // drops hours, so 3700 seconds prints "01:40.000", and a negative sec makes the DateTime
        // constructor throw.
        System.DateTime result = new System.DateTime((long)(sec * 1000) * TimeSpan.TicksPerMillisecond);
        return (result.ToString("mm:ss.fff"));
    }

    /// <summary>
    /// Repeats symbol num times by concatenation; a negative num skips the loop and returns an
    /// empty string, the same as 0.
    /// </summary>
    public static string Characters(string symbol, int num)
    {
        if (num == 0) return string.Empty;

        string res = string.Empty;
        for (int i = 0; i < num; i++)
        {
            res += symbol;
        }

        return res;
    }
 
    #region Constants Helpers
    /// <summary>
    /// Outside play mode the loaded asset itself is cached. During play a clone made by Instantiate
    /// is cached, so changes made at runtime act on the clone rather than on the loaded asset.
    /// </summary>
    public static CarsInfoScript CarsConstants { 
        get {
            if (_constants == null)
            {
                if (!Application.isPlaying)
                {
                    _constants = Resources.Load<CarsInfoScript>("_CarsInfo");
                }
                else
                {
                    _constants = GameObject.Instantiate(Resources.Load<CarsInfoScript>("_CarsInfo"));
                }
            }
            return _constants;
        } 
    }
    private static CarsInfoScript _constants;

    /// <summary>
    /// This and the similar properties below use the same pattern: the first access loads the
    /// asset, clones it with Instantiate and caches the clone. If the path does not resolve,
    /// Instantiate receives null and throws.
    /// </summary>
    public static UpgradesPointsScript UpgradesConstants
    {
        get
        {
            if (_upgrades == null)
            {
                _upgrades = GameObject.Instantiate(Resources.Load<UpgradesPointsScript>("_UpgradesInfo"));
            }
            return _upgrades;

        }
    }
    private static UpgradesPointsScript _upgrades;

    public static LevelsInfoScript LevelsConstants
    {
        get
        {
            if (_lconstants == null)
            {
                _lconstants = GameObject.Instantiate(Resources.Load<LevelsInfoScript>("_LevelsInfo"));
            }
            return _lconstants;
        }
    }
    private static LevelsInfoScript _lconstants;

    public static AchivsInfo AchivementsInfo
    {
        get
        {
            if (_achivsinfo == null)
            {
                _achivsinfo = GameObject.Instantiate(Resources.Load<AchivsInfo>("_AchivementsInfo"));
            }
            return _achivsinfo;
        }
    }
    private static AchivsInfo _achivsinfo;

    public static CarBonusSettings GameConstants
    {
        get
        {
            if (_gameconstants == null)
            {
                _gameconstants = GameObject.Instantiate(Resources.Load<CarBonusSettings>("_GameConstants"));
            }
            return _gameconstants;
        }
    }
    private static CarBonusSettings _gameconstants;

    public static ChestsInfoScript ChestsInfo
    {
        get
        {
            if (_chestsinfo == null)
            {
                _chestsinfo = GameObject.Instantiate(Resources.Load<ChestsInfoScript>("_ChestsInfo"));
            }
            return _chestsinfo;
        }
    }
    private static ChestsInfoScript _chestsinfo;

    public static AIsInfoScript AIsContants
    {
        get
        {
            if (_aisconstants == null)
            {
                _aisconstants = GameObject.Instantiate(Resources.Load<AIsInfoScript>("_AIsInfo"));
            }
            return _aisconstants;
        }
    }
    private static AIsInfoScript _aisconstants;

    public static DefaultAvatarsScript DefaultIcons
    {
        get
        {
            if (_defaultIcons == null)
            {
                _defaultIcons = GameObject.Instantiate(Resources.Load<DefaultAvatarsScript>("_DefaultAvatarsInfo"));
            }
            return _defaultIcons;

        }
    }
    private static DefaultAvatarsScript _defaultIcons;

    public static AllSmilesList SmilesList
    {
        get
        {
            if (_allSmiles == null)
            {
                _allSmiles = GameObject.Instantiate(Resources.Load<AllSmilesList>("_AllSmilesList"));
            }
            return _allSmiles;

        }
    }
    private static AllSmilesList _allSmiles;

    public static ChatSmilesList1 ChatSmilesList1
    {
        get
        {
            if (_chatSmiles1 == null)
            {
                _chatSmiles1 = GameObject.Instantiate(Resources.Load<ChatSmilesList1>("_ChatSmiles1"));
            }
            return _chatSmiles1;

        }
    }
    private static ChatSmilesList1 _chatSmiles1;

    public static ChatSmilesList2 ChatSmilesList2
    {
        get
        {
            if (_chatSmiles2 == null)
            {
                _chatSmiles2 = GameObject.Instantiate(Resources.Load<ChatSmilesList2>("_ChatSmiles2"));
            }
            return _chatSmiles2;

        }
    }
    private static ChatSmilesList2 _chatSmiles2;

    public static CustomizationInfoScript CustInfo
    {
        get
        {
            if (_custInfo == null)
            {
                _custInfo = GameObject.Instantiate(Resources.Load<CustomizationInfoScript>("_CustomizationInfo"));
            }
            return _custInfo;

        }
    }
    private static CustomizationInfoScript _custInfo;

    public static ExpInfoScript ExpInfo
    {
        get
        {
            if (_expInfo == null)
            {
                _expInfo = GameObject.Instantiate(Resources.Load<ExpInfoScript>("_RanksInfo"));
            }
            return _expInfo;
        }
    }
    private static ExpInfoScript _expInfo;

    public static SinglePlayerInfoScript SinglePlayerConstants
    {
        get
        {
            if (_singeconstants == null)
            {
                _singeconstants = GameObject.Instantiate(Resources.Load<SinglePlayerInfoScript>("_SinglePlayerInfo"));
            }
            return _singeconstants;
        }
    }
    private static SinglePlayerInfoScript _singeconstants;

    /// <summary>
    /// Unlike its neighbours, this property caches the loaded asset without cloning it, so writes
    /// go to the shared loaded object.
    /// </summary>
    public static AIRecordInfo AIRecordsInfo
    {
        get
        {
            if (_airecords == null)
            {
                _airecords = Resources.Load<AIRecordInfo>("_AIsRecordsInfo");
            }
            return _airecords;
        }
    }
    private static AIRecordInfo _airecords;

    public static InAppInfo InAppInfo
    {
        get
        {
            if (_inappinfo == null)
            {
                _inappinfo = GameObject.Instantiate(Resources.Load<InAppInfo>("_InAppInfo"));
            }

            return _inappinfo;

        }
    }
    private static InAppInfo _inappinfo;
    #endregion

    #region Metoda Constants

    /// <summary>
    /// Falls back to Location.Dragon when no level has that Name; when several match, the last one
    /// wins.
    /// </summary>
    public static Location GetLocationByLevelName(string name)
    {
        Location loc = Location.Dragon;

        for (int i = 0; i < LevelsConstants.LevelsInfo.Count; i++)
        {
            if (LevelsConstants.LevelsInfo[i].Name == name)
            {
                loc = LevelsConstants.LevelsInfo[i].Location;
            }
        }

        return loc;
    }

    /// <summary>
    /// Returns an empty string when no level has that NickName; the last match wins.
    /// </summary>
    public static string GetLevelNameByNick(string nick)
    {
        string res = string.Empty;

        for (int i = 0; i < LevelsConstants.LevelsInfo.Count; i++)
        {
            if (LevelsConstants.LevelsInfo[i].NickName == nick)
            {
                res = LevelsConstants.LevelsInfo[i].Name;
            }
        }

        return res;
    }

    /// <summary>
    /// Returns 1 when no level has that Name, so the result is always a usable ID.
    /// </summary>
    public static int GetLevelIDByName(string nick)
    {
        int res = 1;

        for (int i = 0; i < LevelsConstants.LevelsInfo.Count; i++)
        {
            if (LevelsConstants.LevelsInfo[i].Name == nick)
            {
                res = LevelsConstants.LevelsInfo[i].ID;
            }
        }

        return res;
    }

    public static string GetLevelNameByID(int ID)
    {
        // Returns an empty string for an unknown ID; the last match wins.
        string res = string.Empty;

        for (int i = 0; i < LevelsConstants.LevelsInfo.Count; i++)
        {
            if (LevelsConstants.LevelsInfo[i].ID == ID)
            {
                res = LevelsConstants.LevelsInfo[i].Name;
            }
        }

        return res;
    }

    /// <summary>
    /// Two passes: the nick is mapped to a Location, defaulting to Dragon, and that Location is
    /// then mapped to its icon. An unknown nick still returns Dragon's icon, and null is returned
    /// only if the location list has no entry for the location found.
    /// </summary>
    public static Texture2D GetLevelTextureByNick(string nick)
    {
        Texture2D res = null;
        Location loc = Location.Dragon;

        for (int i = 0; i < LevelsConstants.LevelsInfo.Count; i++)
        {
            if (LevelsConstants.LevelsInfo[i].NickName == nick)
            {
                loc = LevelsConstants.LevelsInfo[i].Location;
            }
        }

        for (int i = 0; i < LevelsConstants.LocationsInfo.Count; i++)
        {
            if (LevelsConstants.LocationsInfo[i].Location == loc)
            {
                res = LevelsConstants.LocationsInfo[i].Ico;
            }
        }

        return res;
    }

    /// <summary>
    /// Returns Color.clear when no ground entry has this location; the last match wins.
    /// </summary>
    public static Color GetParticleColorNameByLoc(Location loc)
    {
        Color res = Color.clear;

        for (int i = 0; i < LevelsConstants.GroundsInfo.Count; i++)
        {
            if (LevelsConstants.GroundsInfo[i].Location == loc)
            {
                res = LevelsConstants.GroundsInfo[i].GroundParticle;
            }
        }

        return res;
    }

    #endregion

    #region Cars Metoda Constants

    /// <summary>
    /// Unlike the level lookups, the car lookups return the first match; this one returns null for
    /// an unknown ID.
    /// </summary>
    public static UnityEngine.GameObject GetCarPrefabByID(int id)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].ID == id)
            {
                return CarsConstants.CarsInfo[i].Prefab;
            }
        }

        return null;
    }

    public static string GetCarNameByID(int id)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].ID == id)
            {
                return CarsConstants.CarsInfo[i].Name;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns 0 when no car has that Name.
    /// </summary>
    public static int GetCarIDByName(string name)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].Name == name)
            {
                return CarsConstants.CarsInfo[i].ID;
            }
        }

        return 0;
    }

    /// <summary>
    /// Compares the prefab's object name and reads Prefab.name for every entry it visits; returns 0
    /// when nothing matches.
    /// </summary>
    public static int GetCarIDByPrefabName(string name)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].Prefab.name == name)
            {
                return CarsConstants.CarsInfo[i].ID;
            }
        }

        return 0;
    }

    /// <summary>
    /// Matches by Unity object reference, so it finds a car only when given the exact prefab asset
    /// and not a scene instance of it.
    /// </summary>
    public static int GetCarIDByPrefab(GameObject prefab)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].Prefab == prefab)
            {
                return CarsConstants.CarsInfo[i].ID;
            }
        }

        return 0;
    }

    public static string GetCarPrefabNameByID(int id)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].ID == id)
            {
                return CarsConstants.CarsInfo[i].Prefab.name;
            }
        }

        return null;
    }

    /// <summary>
    /// This overload matches on the car's Name string, not on its ID, and returns null when no
    /// entry matches.
    /// </summary>
    public static UnityEngine.GameObject GetCarPrefabByID(string Name)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].Name == Name)
            {
                return CarsConstants.CarsInfo[i].Prefab;
            }
        }

        return null;
    }

    /// <summary>
    /// Never returns null: an unknown name gives a freshly constructed CarInfo with default values.
    /// </summary>
    public static CarInfo GetCarByName(string Name)
    {
        for (int i = 0; i < CarsConstants.CarsInfo.Count; i++)
        {
            if (CarsConstants.CarsInfo[i].Name == Name)
            {
                return CarsConstants.CarsInfo[i];
            }
        }

        return new CarInfo();
    }

    #endregion

    /// <summary>
    /// if img == null save local id on file system
    /// else write byte array to fileSys and sey to server
    /// </summary>
    /// <param name="localID"></param>
    /// <param name="img"></param>
    public static void SaveRealAvatar(int localID = -1, Texture2D img = null)
    {
        // A non-negative localID selects a built-in avatar. Deleting avatar.png keeps
        // GetRealAvatar from loading an older uploaded image ahead of it.
        if (localID > -1)
        {
            string filePath = Path.Combine(Application.persistentDataPath, "avatar.png");

            // Если файл с аватаром существует, то удаляем его
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            ProgressManager.account.realAvatarID = localID;
            Lorvizo.Multiplayer.Managers.MPRequests.SetAvatar(localID);
        }
        else
            if (img != null)
            {
                // Upload branch: the texture must be readable for EncodeToPNG. Write failures are
                // only logged, and the server update below still runs.
                byte[] pngData = img.EncodeToPNG();

                string filePath = Path.Combine(Application.persistentDataPath, "avatar.png");

                try
                {
                    File.WriteAllBytes(filePath, pngData);
                }
                catch (Exception ex)
                {
                    Debug.Log("Error writing avatar: " + ex.Message);
                }

                //если подключены - то скидываем на сервер
                if (ConnectionManager.instance.IsConnected)
                {                    
                    // The ID is set to -1 and the image sent only while connected; offline, the
                    // file is written but realAvatarID keeps its previous value.
                    ProgressManager.account.realAvatarID = -1;
                    Lorvizo.Multiplayer.Managers.MPRequests.SetAvatar(img);
                }
            }
            else
            {
                // With neither argument, a random built-in avatar is picked only if none is set
                // yet, and the current ID is sent to the server either way.
                if (ProgressManager.account.realAvatarID < 0)
                {
                    ProgressManager.account.realAvatarID = UnityEngine.Random.Range(0, DefaultIcons.Avatars.Count);
                }
                Lorvizo.Multiplayer.Managers.MPRequests.SetAvatar(ProgressManager.account.realAvatarID);
            }

        // Set in all three branches; GetRealAvatar uses it to tell whether a random default still
        // has to be chosen.
        ProgressManager.account.realAvatarSaved = true;
    }

    /// <summary>
    /// return texture for profile panel avatar
    /// before load random avatar from scriptable if never save
    /// </summary>
    /// <returns></returns>
    public static Texture2D GetRealAvatar()
    {
        if (ProgressManager.account.realAvatarID < 0) // avatar image, local list
        {
            // First call before any save: a random built-in avatar is chosen, marked as saved and
            // sent to the server, so later calls return the same one.
            if (!ProgressManager.account.realAvatarSaved)
            {
                ProgressManager.account.realAvatarID = UnityEngine.Random.Range(0, DefaultIcons.Avatars.Count);
                ProgressManager.account.realAvatarSaved = true;
                Lorvizo.Multiplayer.Managers.MPRequests.SetAvatar(ProgressManager.account.realAvatarID);

                return DefaultIcons.Avatars[ProgressManager.account.realAvatarID];
            }
            else
            {
                // A negative ID that has already been saved means the stored file is tried first.
                string filePath = Path.Combine(Application.persistentDataPath, "avatar.png");

                if (File.Exists(filePath))
                {
                    // Загружаем массив байтов из файла
                    byte[] bytes = File.ReadAllBytes(filePath);

                    // The 2x2 size is only a starting size; LoadImage replaces the size and pixels
                    // with those of the decoded PNG.
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    tex.LoadImage(bytes);

                    return tex;
                }
                else
                {
                    // With no file on disk, the code falls back to a random built-in avatar, marks
                    // it saved and reports it to the server.
                    if (ProgressManager.account.realAvatarID < 0)
                    {
                        ProgressManager.account.realAvatarID = UnityEngine.Random.Range(0, DefaultIcons.Avatars.Count);
                        ProgressManager.account.realAvatarSaved = true;
                        Lorvizo.Multiplayer.Managers.MPRequests.SetAvatar(ProgressManager.account.realAvatarID);
                    }
                    return DefaultIcons.Avatars[ProgressManager.account.realAvatarID];
                }
            }
        }
        else //uploaded image
        {
            // With a non-negative ID, an existing avatar.png still takes precedence over the
            // built-in icon.
            string filePath = Path.Combine(Application.persistentDataPath, "avatar.png");

            if (File.Exists(filePath))
            {
                // Загружаем массив байтов из файла
                byte[] bytes = File.ReadAllBytes(filePath);

                // Создаем текстуру и загружаем в нее массив байтов
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                tex.LoadImage(bytes);

                return tex;
            }
            else
            {
                // realAvatarID is used directly as an index, so it must be below
                // DefaultIcons.Avatars.Count or the lookup throws.
                return DefaultIcons.Avatars[ProgressManager.account.realAvatarID];
            }
        }
    }
}
