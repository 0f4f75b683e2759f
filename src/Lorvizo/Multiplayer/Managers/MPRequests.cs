/*
 * Wraps the SmartFox extension protocol for the game's multiplayer features. Public methods pack
 * their arguments into an SFSObject and send a named command. A single response handler reads each
 * reply's "cmd" and raises the matching static event. Init must run after MPConnection.Session
 * exists so the handler gets attached, and it also follows later session swaps through
 * MPConnection.OnSfsChanged. Large payloads travel as numbered keys: strings as "str_0",
 * "str_1"... and binary data as "arr_0", "arr_1"... The senders split them, and the handler joins
 * them back in index order.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// All state is static, so every subscriber shares one set of events and one attachment to the
    /// session.
    /// </summary>
    public static class MPRequests
    {
        #region Inner Stuff

        #region Delegates

        public delegate void DelUserNameReceived(int id, string databaseName);

        public delegate void DelUserNameChanged(string username);

        public delegate void DelProgressReceived(string progress, byte[] data);

        public delegate void DelProgressSaved(bool success);

        public delegate void DelAvatarSaved(bool success);

        /// <summary>
        /// Carries the numeric id of a preset avatar, as opposed to the uploaded texture passed by
        /// DelAvatarReceivedSelf.
        /// </summary>
        public delegate void DelAvatarReceivedLocal(int id, int avatar_id);

        public delegate void DelAvatarReceivedSelf(int id, Texture2D texture);

        //name, avatar_id (default avatar -1) and texture if any
        public delegate void DelAvatarReceivedByName(string name, int avatar_id, Texture2D texture);

        public delegate void DelQRLobbyStartsIn(int seconds);

        public delegate void DelQRLobbyStopTimer();

        public delegate void DelQRLobbyLoadRace(int level);

        public delegate void DelQRRaceCounter(int seconds);

        public delegate void DelQRStart();

        public delegate void DelQRUserChangeCar(int userId, int[] tuning);

        public delegate void DelQRUserFinish(int userId, double milliseconds);

        public delegate void DelQRAIFinish(int ai_id);

        public delegate void DelQRFinishTimer(int seconds);

        public delegate void DelQRFinishEndRace();

        public delegate void DelCheastResponse(MPCheastRequestType type, params MPCheast[] cheasts);

        public delegate void DelGetLeaderboard(LeaderboardType leaderboardType, List<MPLeaderUser> users);

        /// <summary>
        /// The optional item string is whatever the reply's "item" field holds.
        /// </summary>
        public delegate void DelOnWalletUpdate(bool isSuccess, int walletValue, string item = "");

        public delegate void DelDataUpdate(int newValue);

        public delegate void DelFacebookIDUpdate(string fb_id);

        public delegate void DelFacebookIDConflict(List<MPAccountMerge> duplicates);

        public delegate void DelUserBecomeKing();

        public delegate void DelKingReceived(MPLeaderUser king);

        public delegate void DelTimeToResetDailyScoresReceived(long milliseconds);

        public delegate void DelStatisticsReceived(MPStatistics statistics);

        public delegate void DelPingPong(int value);

        #endregion

        /// <summary>
        /// Keeps Init from adding the response handler to the session more than once; nothing in
        /// this class sets it back to false.
        /// </summary>
        private static bool isInited = false;

        #region Events

        /// <summary>
        /// Вызывается при успешной проверке ника
        /// </summary>
        public static event DelUserNameReceived OnUserNameReceived = delegate { };
        /// <summary>
        /// Every event starts with an empty delegate, so the handler can invoke it without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public static event DelUserNameChanged OnUserNameChanged = delegate { };
        public static event DelUserNameChanged OnUserNameChangedAlreadyExists = delegate { };
        public static event DelProgressReceived OnProgressReceived = delegate { };
        public static event DelProgressSaved OnProgressSaved = delegate { };
        /// <summary>
        /// Reuses the progress-saved signature; the flag is true only when the merge reply contains
        /// both "name" and "pass".
        /// </summary>
        public static event DelProgressSaved OnMergeComplete = delegate { };
        public static event DelAvatarSaved OnAvatarSaved = delegate { };
        public static event DelAvatarReceivedLocal OnAvatarReceivedLocal = delegate { };
        public static event DelAvatarReceivedSelf OnAvatarReceivedSelf = delegate { };
        public static event DelAvatarReceivedByName OnAvatarReceivedByName = delegate { };
        /// <summary>
        /// The quick-race events each map one-to-one onto a "qr_" or lobby reply, passing that
        /// reply's single field when it has one.
        /// </summary>
        public static event DelQRLobbyStartsIn OnQRLobbyStartsIn = delegate { };
        public static event DelQRLobbyStopTimer OnQRLobbyTimerStopped = delegate { };
        public static event DelQRLobbyLoadRace OnQRLobbyLoadRace = delegate { };
        public static event DelQRRaceCounter OnQRStartCounter = delegate { };
        public static event DelQRStart OnQRStart = delegate { };
        public static event DelQRUserChangeCar OnQRUserChangeCar = delegate { };

        /// <summary>
        /// Приходит игроку когда финиширует любой другой участник 
        /// </summary>
        public static event DelQRUserFinish OnQRUserFinish = delegate { };

        public static event DelQRAIFinish OnQRAiFinish = delegate { };
        public static event DelQRFinishTimer OnQRFinishTimer = delegate { };
        public static event DelQRFinishEndRace OnQRFinishEndRace = delegate { };
        public static event DelCheastResponse OnCheastResponse = delegate { };
        public static event DelGetLeaderboard OnLeaderboardReceived = delegate { };
        public static event DelOnWalletUpdate OnWalletUpdate = delegate { };

        /// <summary>
        /// Rank and cars count both arrive on "data_update", while cups come on their own
        /// "cups_update" command.
        /// </summary>
        public static event DelDataUpdate OnRankUpdate = delegate { };
        public static event DelDataUpdate OnCarsCountUpdate = delegate { };
        public static event DelDataUpdate OnCupsUpdate = delegate { };
        public static event DelFacebookIDUpdate OnFacebookIDUpdated = delegate { };
        public static event DelFacebookIDConflict OnFacebookIDConflict = delegate { };

        /// <summary>
        /// Используется только для получения себя как короля
        /// </summary>
        public static event DelUserBecomeKing OnUserBecomeKing = delegate { };

        /// <summary>
        /// Raised on "crown_received", which is separate from "king_become" that raises
        /// OnUserBecomeKing.
        /// </summary>
        public static event DelUserBecomeKing OnUserReceiveCrown = delegate { };
        public static event DelKingReceived OnKingReceived = delegate { };
        /// <summary>
        /// OnKingReceived answers GetKing through "king_get", and OnKingUpdated fires on
        /// "king_update", which no method here requests. Both carry a user built the same way.
        /// </summary>
        public static event DelKingReceived OnKingUpdated = delegate { };
        public static event DelTimeToResetDailyScoresReceived OnTimeToResetDailyScoresReceived = delegate { };
        public static event DelStatisticsReceived OnStatisticsReceived = delegate { };

        public static event DelPingPong OnPingPong = delegate { };

        #endregion

        #endregion

        /// <summary>
        /// Attaches OnExtensionResponse to the current session and subscribes to session swaps,
        /// then returns true; repeated calls change nothing. MPConnection.Session is dereferenced
        /// on the first call, so it must already be set.
        /// </summary>
        public static bool Init()
        {
            if (!isInited)
            {
                MPConnection.OnSfsChanged += OnSfsChanged;
                MPConnection.Session.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
                isInited = true;
            }

            return isInited;
        }

        #region Общие фишки

        /// <summary>
        /// When MPConnection supplies another SmartFox instance, the handler is attached to it as
        /// well; without this, replies on the new session would raise no events.
        /// </summary>
        private static void OnSfsChanged(SmartFox sfs)
        {
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        }

        /// <summary>
        /// With toRoom set, the command is addressed to Session.LastJoinedRoom, which the
        /// quick-race commands (qr_change_car, qr_finish, qr_ai_finish, qr_ready_to_start) rely on;
        /// all others go without a room target.
        /// </summary>
        private static void Send(string extCmd, ISFSObject parameters, bool toRoom = false)
        {
            if (toRoom)
            {
                MPConnection.Session.Send(new ExtensionRequest(extCmd, parameters, MPConnection.Session.LastJoinedRoom));
            }
            else
            {
                MPConnection.Session.Send(new ExtensionRequest(extCmd, parameters));
            }
        }

        /// <summary>
        /// Goes out as a public message to the last joined room rather than as an extension
        /// command.
        /// </summary>
        public static void QRSendMessage(string message, ISFSObject parameters)
        {
            MPConnection.Session.Send(new PublicMessageRequest(message, parameters, MPConnection.Session.LastJoinedRoom));
        }

        #endregion

        #region Запросы на сервак

        /// <summary>
        /// The value is sent under "t", and the "pong" case reads "t" from its reply and passes it
        /// to OnPingPong.
        /// </summary>
        public static void Ping(int value = 0)
        {
            var obj = new SFSObject();
            obj.PutInt("t", value);
            Send($"ping", obj);
        }

        /// <summary>
        /// Sent without a room target; the lobby and race replies that follow arrive through the
        /// response handler as the qr_ events.
        /// </summary>
        public static void QuickRaceJoin(int carPower, int carPowerRadius, int level_id, int[] tuning, int maxPlayers = 4)
        {
            var obj = new SFSObject();
            obj.PutInt("carPower", carPower);
            obj.PutInt("carPowerRadius", carPowerRadius);
            obj.PutInt("level_id", level_id);
            obj.PutIntArray("tuning", tuning);
            obj.PutInt("maxPlayers", maxPlayers);
            Send($"qr_join", obj);
        }

        public static void QRLobbyChangeCar(int[] tuning)
        {
            var obj = new SFSObject();
            obj.PutIntArray("tuning", tuning);
            Send($"qr_change_car", obj, true);
        }

        public static void QRSendFinish(double milliseconds)
        {
            var obj = new SFSObject();
            obj.PutDouble("milliseconds", milliseconds);
            Send($"qr_finish", obj, true);
        }

        public static void QRSendAIFinished(int ai_id)
        {
            var obj = new SFSObject();
            obj.PutInt("ai_id", ai_id);
            Send($"qr_ai_finish", obj, true);
        }

        /// <summary>
        /// With the default -1 the request carries no "id" key, while any id of 0 or above is sent.
        /// The reply raises OnUserNameReceived with the returned id and name.
        /// </summary>
        public static void GetUserName(int id = -1)
        {
            var obj = new SFSObject();
            if (id > -1)
            {
                obj.PutInt("id", id);
            }
            Send($"get_username", obj);
        }

        public static void SetUserName(string newName)
        {
            ISFSObject obj = new SFSObject();

            // Truncation counts UTF-16 chars, not bytes, so a 25-char name keeps its first 20
            // chars.
            if (newName.Length > 20)
            {
                newName = newName.Remove(20);
            }
            // The name travels as UTF-8 bytes widened to shorts under "arr_" keys: "abc" becomes
            // bytes 97, 98, 99, then short[]{97, 98, 99} in "arr_0".
            byte[] array = Encoding.UTF8.GetBytes(newName);
            obj = PutByteArrayAsShortArrayIntoSFSObject(obj, array);
            Send($"set_username", obj);
        }

        /// <summary>
        /// Both passwords are hashed with PasswordUtil.MD5Password before sending, so the plain
        /// text never enters the SFSObject. The reply only logs a line and raises no event.
        /// </summary>
        public static void SetPassword(string currentPass, string newPass)
        {
            var hashedPass = PasswordUtil.MD5Password(currentPass);
            var hashedNewPass = PasswordUtil.MD5Password(newPass);
            SFSObject obj = new SFSObject();
            obj.PutUtfString("password", hashedPass);
            obj.PutUtfString("new_password", hashedNewPass);
            Send($"set_password", obj);
        }

        /// <summary>
        /// Spreads the string over "str_0", "str_1"... so each piece fits one UTF string, and the
        /// get_progress case joins them back in index order. An empty string sends no "str_" keys
        /// at all.
        /// </summary>
        public static void SetProgress(string data)
        {
            SFSObject obj = new SFSObject();

            int count = 0;
            int start = 0;
            while (start < data.Length)
            {
                // Example: 40000 ASCII chars give a first portion of 32767 chars and a second of
                // 7233. A 32767-char portion of 2-byte chars would be 65534 bytes, so it drops to
                // 16383 chars, or 32766 bytes.
                int portionLength = Math.Min(short.MaxValue, data.Length - start);
                // The UTF string limit is 32767 bytes, so a portion of wider chars is halved until it fits.
                while (Encoding.UTF8.GetByteCount(data.Substring(start, portionLength)) > short.MaxValue)
                    portionLength /= 2;

                obj.PutUtfString("str_" + count.ToString(), data.Substring(start, portionLength));

                // Advancing by the accepted length makes the next portion start right after the
                // chars already stored, so no text is duplicated or lost between keys.
                start += portionLength;
                count++;
            }

            Send("set_progress", obj);
        }

        /// <summary>
        /// The binary form uses one "bytes" key with no splitting. get_progress hands it back as
        /// the second argument of OnProgressReceived, alongside any string chunks.
        /// </summary>
        public static void SetProgress(byte[] data)
        {
            SFSObject obj = new SFSObject();
            ByteArray array = new ByteArray(data);

            obj.PutByteArray("bytes", array);
            Send("set_progress", obj);
        }

        public static void GetProgress()
        {
            SFSObject obj = new SFSObject();

            Send("get_progress", obj);
        }

        /// <summary>
        /// As with GetUserName, -1 leaves out the "id" key. How the reply is handled depends on
        /// whether its id is int.MinValue.
        /// </summary>
        public static void GetAvatar(int id = -1)
        {
            SFSObject obj = new SFSObject();

            if (id > -1)
            {
                obj.PutInt("id", id);
            }

            Send($"get_avatar", obj);
        }

        /// <summary>
        /// Asks by name under "title"; the handler routes a reply whose id is int.MinValue to
        /// OnAvatarReceivedByName with the reply's title.
        /// </summary>
        public static void GetAvatar(string Name)
        {
            var obj = new SFSObject();
            obj.PutUtfString("title", Name);
            Send("get_avatar", obj);
        }

        /// <summary>
        /// The source code goes out as the string "1", while replies carry "source" as an int
        /// compared with MPAvatarSource.Local.
        /// </summary>
        public static void SetAvatar(int localAvatarID)
        {
            var obj = new SFSObject();
            obj.PutUtfString("source", "1");//1 - local 2 - custom
            obj.PutInt("local_id", localAvatarID);

            Send($"set_avatar", obj);
        }

        /// <summary>
        /// The PNG bytes are widened to shorts and split into chunks of at most 32767: a 70000-byte
        /// PNG fills arr_0 and arr_1 with 32767 each and arr_2 with 4466. The reply only reports
        /// whether a "success" key exists.
        /// </summary>
        public static void SetAvatar(Texture2D texture)
        {
            ISFSObject obj = new SFSObject();
            obj.PutUtfString("source", "2");//1 - local 2 - custom
            byte[] array = texture.EncodeToPNG();
            obj = PutByteArrayAsShortArrayIntoSFSObject(obj, array);
            Send($"set_avatar", obj);
        }

        public static void SendQRReadyToStart()
        {
            var obj = new SFSObject();
            Send("qr_ready_to_start", obj, true);
        }

        /// <summary>
        /// forceIncludePlayer goes out as "find_user". The type is sent as the enum's int, and the
        /// reply's "type" is cast back to LeaderboardType.
        /// </summary>
        public static void GetLeaderboard(LeaderboardType leaderboardType, int maxCount = 10, bool forceIncludePlayer = false)
        {
            SFSObject obj = new SFSObject();

            obj.PutInt("count", maxCount);
            obj.PutBool("find_user", forceIncludePlayer);
            obj.PutInt("type", (int)leaderboardType);

            Send("get_leaderboard", obj);
        }

        /// <summary>
        /// The request type travels as the enum name, which the response handler matches against
        /// "Check", "Create" and "Collect". cheast_id is always sent, -1 by default, and
        /// "seconds_to_unlock" is added only for Create.
        /// </summary>
        public static void CheastRequest(MPCheastRequestType request_type, int cheast_id = -1, long secondsToUnlockOnCreate = -1)
        {
            SFSObject obj = new SFSObject();
            obj.PutUtfString("request_type", request_type.ToString());
            obj.PutInt("cheast_id", cheast_id);
            if (request_type == MPCheastRequestType.Create)
            {
                obj.PutLong("seconds_to_unlock", secondsToUnlockOnCreate);
            }

            Send("cheast_request", obj);
        }

        /// <summary>
        /// The reply raises OnWalletUpdate with its "result" flag, the "walletValue" and the
        /// reply's "item" string.
        /// </summary>
        public static void WalletUpdate(int itemValue, string item = "")
        {
            var obj = new SFSObject();
            obj.PutInt("itemValue", itemValue);
            obj.PutUtfString("item", item);
            Send("wallet_update", obj);
        }

        /// <summary>
        /// SetRank and SetCarsCount share the "data_update" command and differ only in the key they
        /// send; the reply handler checks each key on its own.
        /// </summary>
        public static void SetRank(int rank)
        {
            var obj = new SFSObject();
            obj.PutInt("rank", rank);
            Send("data_update", obj);
        }

        public static void SetCarsCount(int carsCount)
        {
            var obj = new SFSObject();
            obj.PutInt("carsCount", carsCount);
            Send("data_update", obj);
        }

        public static void SetCountry(string country)
        {
            var obj = new SFSObject();
            obj.PutUtfString("country", country);
            Send($"set_country", obj);
        }

        /// <summary>
        /// The reply comes back either as "set_facebook" with an fb_id or as
        /// "set_facebook_conflict" with a list of duplicates.
        /// </summary>
        public static void SetFacebookID(string fb_id)
        {
            var obj = new SFSObject();
            obj.PutUtfString("fb_id", fb_id);
            Send($"set_facebook", obj);
        }

        /// <summary>
        /// "type" is always "set" from this method.
        /// </summary>
        public static void SetOneSignalPushID(string push_id)
        {
            var obj = new SFSObject();
            obj.PutUtfString("type", "set");
            obj.PutUtfString("push_id", push_id);
            Send($"one_signal", obj);
        }

        /// <summary>
        /// The "king_get" reply raises OnKingReceived with a user whose place is long.MaxValue.
        /// </summary>
        public static void GetKing()
        {
            var obj = new SFSObject();
            Send($"king_get", obj);
        }

        public static void GetTimeToResetDailyScores()
        {
            var obj = new SFSObject();
            // The reply carries "time" as a long, passed unchanged to
            // OnTimeToResetDailyScoresReceived.
            Send($"time_to_reset_daily_scores", obj);
        }

        public static void GetStatistics()
        {
            var obj = new SFSObject();
            Send($"get_stat", obj);
        }

        /// <summary>
        /// NameToMerge goes under "merge_title", and dataToSave is split into "str_" chunks by the
        /// same rule as SetProgress(string). The reply raises OnMergeComplete.
        /// </summary>
        public static void MergeAccounts(string NameToMerge, string dataToSave)
        {
            var obj = new SFSObject();
            obj.PutUtfString("merge_title", NameToMerge);

            int count = 0;
            int start = 0;
            while (start < dataToSave.Length)
            {
                int portionLength = Math.Min(short.MaxValue, dataToSave.Length - start);
                // The UTF string limit is 32767 bytes, so a portion of wider chars is halved until it fits.
                while (Encoding.UTF8.GetByteCount(dataToSave.Substring(start, portionLength)) > short.MaxValue)
                    portionLength /= 2;

                obj.PutUtfString("str_" + count.ToString(), dataToSave.Substring(start, portionLength));

                start += portionLength;
                count++;
            }
            Send("merge_account", obj);
        }

        /// <summary>
        /// params lets callers pass several ids or one array, and all of them go out in one
        /// "user_ids" int array.
        /// </summary>
        public static void ReportUsers(params int[] user_ids)
        {
            var obj = new SFSObject();
            obj.PutIntArray("user_ids", user_ids);
            Send($"report_users", obj);
        }

        /// <summary>
        /// Flags the request as returning rows ("rs" true) unless its text begins with update,
        /// insert, delete or alter in any letter case. "UPDATE cars ..." gives rs false, while
        /// "select ..." gives rs true.
        /// </summary>
        public static void ExecuteSQL(string request)
        {
            string[] modifyingCommands = new string[] { "update", "insert", "delete", "alter" };
            bool isModifying = false;
            var obj = new SFSObject();

            foreach (string command in modifyingCommands)
            {
                if (request.ToLower().StartsWith(command.ToLower(), true, CultureInfo.InvariantCulture))
                {
                    isModifying = true;
                    break;
                }
            }

            obj.PutBool("rs", !isModifying);
            obj.PutUtfString("request", request);
            // The session's own user id is sent under "prot", so MySelf must be set, which means a
            // logged-in session.
            obj.PutInt("prot", MPConnection.Session.MySelf.Id);
            Send("exec_sql", obj);
        }

        #endregion

        #region Получение данных с сервака

        /// <summary>
        /// Handles every extension reply: the payload sits in e.Params["params"] and the command
        /// name in e.Params["cmd"]. Commands not listed in the switch are ignored.
        /// </summary>
        private static void OnExtensionResponse(BaseEvent e)
        {
            var data = e.Params["params"] as ISFSObject;
            
            // An "error" key ends the dispatch: the error and, if present, the errorRequest text
            // are logged and no event fires, so a caller waiting on that reply hears nothing.
            if (data.ContainsKey("error"))
            {
                Debug.Log(data.GetUtfString("error"));
                if (data.ContainsKey("errorRequest"))
                {
                    Debug.Log(data.GetUtfString("errorRequest"));
                }
            }
            else
            switch (e.Params["cmd"] as string)
            {
                case "pong":
                    int ping = data.GetInt("t");
                    OnPingPong(ping);
                    break;
                // The braces give each case its own scope, so the same local names can be reused
                // across cases.
                case "wallet_update":
                    {
                        bool isSuccess = data.GetBool("result");
                        int walletValue = data.GetInt("walletValue");
                        string item = data.GetUtfString("item");

                        OnWalletUpdate(isSuccess, walletValue, item);
                    }
                    break;
                // Either key, both or neither may be present, and each key that is present raises
                // its own event.
                case "data_update":
                    {
                        if (data.ContainsKey("rank"))
                            OnRankUpdate(data.GetInt("rank"));
                        if (data.ContainsKey("carsCount"))
                            OnCarsCountUpdate(data.GetInt("carsCount"));
                    }
                    break;
                // Each element of "success" becomes an MPCheast, and optional fields missing from
                // an element keep MPCheast's defaults. A request_type other than the three names
                // raises no event.
                case "cheast_request":
                    {
                        ISFSArray successArray = data.GetSFSArray("success");
                        string request_type = data.GetUtfString("request_type");

                        List<MPCheast> requestedCheasts = new List<MPCheast>();

                        // An empty "success" array still raises the event, with no cheasts.
                        for (int i = 0; i < successArray.Count; i++)
                        {
                            ISFSObject cheast = successArray.GetElementAt(i) as ISFSObject;

                            MPCheast inventorCheast = new MPCheast();
                            inventorCheast.cheast_id = cheast.GetInt("cheast_id");
                            if (cheast.ContainsKey("seconds_to_unlock"))
                                inventorCheast.seconds_to_unlock = cheast.GetLong("seconds_to_unlock");
                            if (cheast.ContainsKey("isCollected"))
                                inventorCheast.isCollected = cheast.GetBool("isCollected");
                            if (cheast.ContainsKey("error"))
                                inventorCheast.error = cheast.GetUtfString("error");

                            requestedCheasts.Add(inventorCheast);
                        }

                        switch (request_type)
                        {
                            case "Check":
                                {
                                    OnCheastResponse(MPCheastRequestType.Check, requestedCheasts.ToArray());
                                    break;
                                }
                            case "Create":
                                {
                                    OnCheastResponse(MPCheastRequestType.Create, requestedCheasts.ToArray());
                                    break;
                                }
                            case "Collect":
                                {
                                    OnCheastResponse(MPCheastRequestType.Collect, requestedCheasts.ToArray());
                                    break;
                                }
                        }
                    }
                    break;
                case "get_username":
                    {
                        var id = data.GetInt("id");
                        var name = data.GetUtfString("name");
                        OnUserNameReceived(id, name);
                    }
                    break;
                case "get_avatar":
                    {
                        // Replies without "source" raise no event.
                        if (data.ContainsKey("source"))
                        {
                            var id = data.GetInt("id");
                            // An id of int.MinValue marks a lookup by title, as sent by
                            // GetAvatar(string).
                            if (id == int.MinValue)
                            {
                                // A local source returns the preset id with no texture, and the
                                // break ends the whole "get_avatar" case.
                                if (data.GetInt("source") == (int)MPAvatarSource.Local)
                                {
                                    //Local avatar search
                                    OnAvatarReceivedByName(data.GetUtfString("title"), data.GetInt("local_id"), null);
                                    break;
                                }
                                else
                                {
                                    // For other sources, image chunks take precedence over
                                    // local_id; with neither, the event gets -1 and null, which is
                                    // the default-avatar case.
                                    Texture2D res_tex = null;
                                    int local_id = -1;
                                    if (data.ContainsKey("arr_0"))
                                    {
                                        // LoadImage resizes the 2x2 placeholder to the decoded
                                        // image's size.
                                        res_tex = new Texture2D(2, 2);
                                        res_tex.LoadImage(MergeToByteArrayFromSFSObjectShortArray(data, "arr_"));
                                    }
                                    else if (data.ContainsKey("local_id") && data.GetInt("local_id") > -1)
                                    {
                                        local_id = data.GetInt("local_id");
                                    }
                                    OnAvatarReceivedByName(data.GetUtfString("title"), local_id, res_tex);
                                }
                            }
                            else
                            {
                                var source = data.GetInt("source");
                                // Source 1 (MPAvatarSource.Local) yields a preset id and 2 yields
                                // a decoded texture; any other value raises no event.
                                switch (source)
                                {
                                    case (int)MPAvatarSource.Local:
                                        //Local id returned
                                        OnAvatarReceivedLocal(id, data.GetInt("local_id"));
                                        break;
                                    case 2:
                                        //texture returned
                                        Texture2D tex = new Texture2D(2, 2);
                                        tex.LoadImage(MergeToByteArrayFromSFSObjectShortArray(data, "arr_"));
                                        OnAvatarReceivedSelf(id, tex);
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case "set_avatar":
                    {
                        // Success here is the presence of the "success" key, not its value.
                        OnAvatarSaved(data.ContainsKey("success"));
                    }
                    break;
                case "set_username":
                    {
                        // "new_name" takes precedence over "exists", and a reply with neither
                        // raises no event.
                        if (data.ContainsKey("new_name"))
                        {
                            OnUserNameChanged(data.GetUtfString("new_name"));
                        }
                        else if (data.ContainsKey("exists"))
                        {
                            OnUserNameChangedAlreadyExists(data.GetUtfString("exists"));
                        }
                    }
                    break;
                case "set_password":
                    {
                        Debug.Log("new pass is set");
                    }
                    break;
                case "set_progress":
                    {
                        // Unlike set_avatar, this reads the boolean value of "success".
                        OnProgressSaved(data.GetBool("success"));
                    }
                    break;
                case "get_progress":
                    {
                        // Both outputs default to empty, so a reply with neither chunks nor bytes
                        // still raises OnProgressReceived with "" and an empty array.
                        string progress = string.Empty;
                        byte[] objData = new byte[0];

                        if (data.ContainsKey("str_0"))
                        {
                            int count = 0;

                            // Reads str_0, str_1... and stops at the first missing index, so
                            // chunks after a gap are not read.
                            while (true)
                            {
                                if (data.ContainsKey("str_" + count.ToString()))
                                {
                                    progress += data.GetUtfString("str_" + count.ToString());
                                }
                                else
                                {
                                    break;
                                }

                                count++;
                            }
                        }
                        if (data.ContainsKey("bytes"))
                        {
                            objData = data.GetByteArray("bytes").Bytes;
                        }

                        OnProgressReceived(progress, objData);
                    }
                    break;
                case "qr_lobby_timer":
                    {
                        int seconds = data.GetInt("seconds");
                        OnQRLobbyStartsIn(seconds);
                    }
                    break;
                case "qr_lobby_start":
                    {
                        int level = data.GetInt("level_id");
                        OnQRLobbyLoadRace(level);
                    }
                    break;
                case "qr_race_timer":
                    {
                        int seconds = data.GetInt("seconds");
                        OnQRStartCounter(seconds);
                    }
                    break;
                case "qr_race_start":
                    {
                        OnQRStart();
                    }
                    break;
                case "qr_change_car":
                    {
                        int userId = data.GetInt("user_id");
                        int[] tuning = data.GetIntArray("tuning");
                        OnQRUserChangeCar(userId, tuning);
                    }
                    break;
                case "qr_user_finish":
                    {
                        int userID = data.GetInt("user_id");
                        double lastTime = data.GetDouble("milliseconds");
                        OnQRUserFinish(userID, lastTime);
                    }
                    break;
                case "qr_ai_finish":
                    {
                        int ai_id = data.GetInt("ai_id");
                        OnQRAiFinish(ai_id);
                    }
                    break;
                case "qr_finish_timer":
                    {
                        int seconds = data.GetInt("seconds");
                        OnQRFinishTimer(seconds);
                    }
                    break;
                case "qr_finish_end":
                    {
                        OnQRFinishEndRace();
                    }
                    break;
                case "lobby_timer_stop":
                    {
                        OnQRLobbyTimerStopped();
                    }
                    break;
                case "king_become":
                    OnUserBecomeKing();
                    break;
                case "time_to_reset_daily_scores":
                    OnTimeToResetDailyScoresReceived(data.GetLong("time"));
                    break;
                case "crown_received":
                    OnUserReceiveCrown();
                    break;
                case "cups_update":
                    OnCupsUpdate(data.GetInt("cups"));
                    break;
                // All three keys are read unconditionally to build MPStatistics.
                case "get_stat":
                    OnStatisticsReceived(new MPStatistics
                    {
                        crowns = data.GetInt("crowns"),
                        cups = data.GetInt("cups"),
                        was_king = data.GetInt("was_king")
                    });
                    break;
                case "set_facebook":
                    OnFacebookIDUpdated(data.GetUtfString("fb_id"));
                    break;
                case "set_facebook_conflict":
                    {
                        ISFSArray dups = data.GetSFSArray("duplicates");
                        var list = new List<MPAccountMerge>();

                        // For each duplicate, its "str_" chunks are joined in index order, as in
                        // get_progress, so each MPAccountMerge holds the whole saved string.
                        for (int i = 0; i < dups.Size(); i++)
                        {
                            string title = dups.GetSFSObject(i).GetUtfString("title");
                            string nickname = dups.GetSFSObject(i).GetUtfString("nickname");
                            string SavedData = string.Empty;
                            int count = 0;

                            while (true)
                            {
                                if (dups.GetSFSObject(i).ContainsKey("str_" + count.ToString()))
                                {
                                    SavedData += dups.GetSFSObject(i).GetUtfString("str_" + count.ToString());
                                }
                                else
                                {
                                    break;
                                }

                                count++;
                            }
                            list.Add(new MPAccountMerge(title, nickname, SavedData));
                        }
                        OnFacebookIDConflict(list);
                    }
                    break;
                case "merge_account":
                    {
                        // Success needs both keys to be present; their values are not read.
                        bool success = data.ContainsKey("name") && data.ContainsKey("pass");
                        OnMergeComplete(success);
                    }
                    break;
                case "exec_sql":
                    {
                        // The reply's own "rs" picks between logging a row array as JSON and
                        // logging the count in "k".
                        if(data.GetBool("rs"))
                            Debug.Log("request ended with data:\n" + data.GetSFSArray("array").ToJson());
                        else
                            Debug.Log("request ended with manipulations count : " + data.GetInt("k"));
                    }
                    break;
                case "king_update":
                    {
                        // The king's identity depends on "source". "local" carries an int
                        // local_id, "self" an uploaded image in "arr_" chunks, and "fb" an fb_id
                        // string, and each uses a different MPLeaderUser constructor. Place is
                        // fixed at long.MaxValue, and an unknown source raises no event.
                        switch (data.GetUtfString("source"))
                        {
                            case "local":
                                OnKingUpdated(new MPLeaderUser(
                                data.GetInt("local_id"),
                                data.GetUtfString("nickname"),
                                data.GetInt("rank"),
                                data.GetInt("cups"),
                                data.GetInt("cars"),
                                data.GetInt("crowns"),
                                data.GetUtfString("country"),
                                data.GetBool("isPlayer"),
                                long.MaxValue));
                                break;
                            case "self":
                                {
                                    Texture2D KingAvatar = new Texture2D(2, 2);
                                    KingAvatar.LoadImage(MergeToByteArrayFromSFSObjectShortArray(data, "arr_"));

                                    OnKingUpdated(new MPLeaderUser(
                                    KingAvatar,
                                    data.GetUtfString("nickname"),
                                    data.GetInt("rank"),
                                    data.GetInt("cups"),
                                    data.GetInt("cars"),
                                    data.GetInt("crowns"),
                                    data.GetUtfString("country"),
                                    data.GetBool("isPlayer"),
                                    long.MaxValue));
                                }
                                break;
                            case "fb":
                                OnKingUpdated(new MPLeaderUser(
                                data.GetUtfString("fb_id"),
                                data.GetUtfString("nickname"),
                                data.GetInt("rank"),
                                data.GetInt("cups"),
                                data.GetInt("cars"),
                                data.GetInt("crowns"),
                                data.GetUtfString("country"),
                                data.GetBool("isPlayer"),
                                long.MaxValue));
                                break;
                        }
                    }
                    break;
                case "king_get":
                    {
                        // Uses the same three-way source mapping as king_update but raises
                        // OnKingReceived instead.
                        switch (data.GetUtfString("source"))
                        {
                            case "local":
                                OnKingReceived(new MPLeaderUser(
                                data.GetInt("local_id"),
                                data.GetUtfString("nickname"),
                                data.GetInt("rank"),
                                data.GetInt("cups"),
                                data.GetInt("cars"),
                                data.GetInt("crowns"),
                                data.GetUtfString("country"),
                                data.GetBool("isPlayer"),
                                long.MaxValue));
                                break;
                            case "self":
                                {
                                    Texture2D KingAvatar = new Texture2D(2, 2);
                                    KingAvatar.LoadImage(MergeToByteArrayFromSFSObjectShortArray(data, "arr_"));

                                    OnKingReceived(new MPLeaderUser(
                                    KingAvatar,
                                    data.GetUtfString("nickname"),
                                    data.GetInt("rank"),
                                    data.GetInt("cups"),
                                    data.GetInt("cars"),
                                    data.GetInt("crowns"),
                                    data.GetUtfString("country"),
                                    data.GetBool("isPlayer"),
                                    long.MaxValue));
                                }
                                break;
                            case "fb":
                                OnKingReceived(new MPLeaderUser(
                                data.GetUtfString("fb_id"),
                                data.GetUtfString("nickname"),
                                data.GetInt("rank"),
                                data.GetInt("cups"),
                                data.GetInt("cars"),
                                data.GetInt("crowns"),
                                data.GetUtfString("country"),
                                data.GetBool("isPlayer"),
                                long.MaxValue));
                                break;
                        }
                    }
                    break;
                case "get_leaderboard":
                    {
                        LeaderboardType leaderboardType = (LeaderboardType)data.GetInt("type");

                        ISFSArray usersArray = data.GetSFSArray("users");
                        var users = new List<MPLeaderUser>();

                        // Each user uses the same source mapping as the king cases, except that
                        // the place comes from the reply.
                        foreach (ISFSObject user in usersArray)
                        {
                            // Users without "place" get long.MaxValue. Users with an unknown
                            // "source" are left out of the list, although the event still fires.
                            long place = long.MaxValue;
                            if (user.ContainsKey("place"))
                            {
                                place = user.GetLong("place");
                            }

                            switch (user.GetUtfString("source"))
                            {
                                case "local":
                                    users.Add(new MPLeaderUser(
                                    user.GetInt("local_id"),
                                    user.GetUtfString("nickname"),
                                    user.GetInt("rank"),
                                    user.GetInt("cups"),
                                    user.GetInt("cars"),
                                    user.GetInt("crowns"),
                                    user.GetUtfString("country"),
                                    user.GetBool("isPlayer"),
                                    place));
                                    break;
                                case "self":
                                    {
                                        Texture2D KingAvatar = new Texture2D(2, 2);
                                        KingAvatar.LoadImage(MergeToByteArrayFromSFSObjectShortArray(user, "arr_"));

                                        users.Add(new MPLeaderUser(
                                        KingAvatar,
                                        user.GetUtfString("nickname"),
                                        user.GetInt("rank"),
                                        user.GetInt("cups"),
                                        user.GetInt("cars"),
                                        user.GetInt("crowns"),
                                        user.GetUtfString("country"),
                                        user.GetBool("isPlayer"),
                                        place));
                                    }
                                    break;
                                case "fb":
                                    users.Add(new MPLeaderUser(
                                    user.GetUtfString("fb_id"),
                                    user.GetUtfString("nickname"),
                                    user.GetInt("rank"),
                                    user.GetInt("cups"),
                                    user.GetInt("cars"),
                                    user.GetInt("crowns"),
                                    user.GetUtfString("country"),
                                    user.GetBool("isPlayer"),
                                    place));
                                    break;
                            }
                        }
                        OnLeaderboardReceived(leaderboardType, users);
                    }
                    break;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Each byte becomes one short holding 0..255, so the result has the same length as the
        /// input.
        /// </summary>
        private static short[] ByteArrayToShortArray(byte[] array)
        {
            short[] res = new short[array.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = array[i];
            }
            return res;
        }

        /// <summary>
        /// Reverses ByteArrayToShortArray: the cast keeps the low 8 bits, so values 0..255 come
        /// back unchanged.
        /// </summary>
        private static byte[] ShortArrayToByteArray(short[] array)
        {
            byte[] res = new byte[array.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = (byte)array[i];
            }
            return res;
        }

        /// <summary>
        /// Joins key+"0", key+"1"... up to the first missing index, accepting either a byte array
        /// or a short array per chunk. A chunk of another type is logged and skipped while the loop
        /// goes on, and with no key+"0" the result is empty.
        /// </summary>
        private static byte[] MergeToByteArrayFromSFSObjectShortArray(ISFSObject obj, string key)
        {
            List<byte> res = new List<byte>();
            for (int i = 0; true; i++)
            {
                string Key = key + i.ToString();
                if (obj.ContainsKey(Key))
                {
                    if (obj.GetData(Key).Type == (byte)SFSDataType.BYTE_ARRAY)
                    {
                        res.AddRange(obj.GetByteArray(Key).Bytes);
                    }
                    else if (obj.GetData(Key).Type == (byte)SFSDataType.SHORT_ARRAY)
                    {
                        res.AddRange(ShortArrayToByteArray(obj.GetShortArray(Key)));
                    }
                    else
                    {
                        Debug.LogError("Error merging bytes!!! " + Environment.StackTrace);
                    }
                }
                else
                {
                    break;
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// SFS user variables has max len of short.MaxValue
        /// </summary>
        private static short[][] SplitBytesByMaxSize(short[] array)
        {
            // Example: 70000 shorts give chunks of 32767, 32767 and 4466. An empty array gives no
            // chunks, so no "arr_" key gets written.
            List<short[]> res = new List<short[]>();
            int count = 0;

            // count * short.MaxValue is the start offset of the next chunk, and the loop stops
            // once that offset reaches the array length.
            while (count * short.MaxValue < array.Length)
            {
                int portionLength = Math.Min(short.MaxValue, array.Length - count * short.MaxValue);

                short[] subArray = new short[portionLength];
                Array.Copy(array, count * short.MaxValue, subArray, 0, portionLength);
                res.Add(subArray);

                count++;
            }
            return res.ToArray();
        }

        /// <summary>
        /// Chunk i goes under "arr_" + i, the prefix that MergeToByteArrayFromSFSObjectShortArray
        /// reads back.
        /// </summary>
        private static ISFSObject PutShortArrayIntoObject(ISFSObject obj, short[][] array)
        {
            //Writes in this mannter: "arr_0".."arr_32767"!!!!!!!
            for (int i = 0; i < array.Length; i++)
            {
                obj.PutShortArray("arr_" + i.ToString(), array[i]);
            }
            return obj;
        }

        /// <summary>
        /// Full send path for binary data: the bytes are widened to shorts, split into chunks of at
        /// most 32767 and written as arr_0, arr_1... into the same object, which is returned.
        /// </summary>
        private static ISFSObject PutByteArrayAsShortArrayIntoSFSObject(ISFSObject obj, byte[] array)
        {
            return PutShortArrayIntoObject(obj, SplitBytesByMaxSize(ByteArrayToShortArray(array)));
        }

        #endregion
    }
}
