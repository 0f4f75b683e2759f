/*
 * Drives the friends screen and the multiplayer lobby seats on top of FriendsLogic, which holds
 * the data lists (Friends, QRInvations, Pendings, SearchRes, usersInRoom), CurrentState and
 * isMain. Three toggles pick a tab, and RefreshInfo then RefreshPanels rebuild the visible lists
 * through RefreshPanel. RefreshPanel reuses a growing pool of cloned FriendPanel rows per list and
 * rebinds their buttons to index-based callbacks. Lobby events (UserAdded, UserDeleted,
 * OnUserExitLobby, OnInvitationError, UserChangedCar) fill or clear entries in CarsInfoPanels.
 * Each of those events except UserAdded ends by pushing seat positions to ChatViewFriends, and
 * UserAdded reaches the same push through UserChangedCar and again at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Lorvizo.Multiplayer;
using Lorvizo.Multiplayer.Friends;
using Sfs2X.Entities.Variables;
using UnityEngine.EventSystems;

public class FriendsView : FriendsLogic
{
    public Button Race;
    public Button Chat;
    public Button ChatActive;

    /// <summary>
    /// Lobby seats; a seat counts as occupied only while its isEmpty is false, and its ID then
    /// names the user in it.
    /// </summary>
    [SerializeField]
    public List<FriendLobbyPanel> CarsInfoPanels = new List<FriendLobbyPanel>();

    [Header("Friends")]
    public Toggle FriendsToggle;
    public GameObject FriendsObj;
    public FriendPanel FriendPanel;
    /// <summary>
    /// Pooled rows for the Friends list; row i always shows Friends[i], and rows beyond the list
    /// length stay hidden but are never destroyed.
    /// </summary>
    private List<FriendPanel> FriendsInfo = new List<FriendPanel>();

    [Header("QRInvation")]
    public Toggle InvationToggle;
    public GameObject InvationsObj;
    public FriendPanel InvationPanel;
    public FriendPanel PendingPanel;
    public GameObject QRMarker;
    public GameObject InviteMarker;
    public GameObject HaveInvation;
    public GameObject HavePending;
    private List<FriendPanel> InvationsInfo = new List<FriendPanel>();
    private List<FriendPanel> PendingsInfo = new List<FriendPanel>();

    [Header("AddFriends")]
    public Toggle AddFriendsToggle;
    public GameObject AddFriendsObj;
    public InputField Name;
    public Button SearchFriendsBtn;
    public GameObject SearchFriendsLoading;
    public FriendPanel SearchPanel;
    public Button btnFriendsInvite;

    public GameObject FBbat;
    public GameObject TxtForFreands;
    public GameObject SearchNotResult;
    public Button FBbutNoFriends;
    /// <summary>
    /// Stays true until the user presses search, so an empty result list is not reported as "no
    /// result" before any search ran.
    /// </summary>
    private bool firstSearch = true;
    private List<FriendPanel> SearchInfo = new List<FriendPanel>();

    public override void Start() {
        base.Start();

        // This first tab choice runs before any onValueChanged listener is attached, so it only
        // sets toggle state.
        if (FriendsManager.QRInvitations.Count > 0 || FriendsManager.PendingRequests.Count > 0)
            InvationToggle.isOn = true;
        else
            FriendsToggle.isOn = true;

        // Every seat starts with the localized "NOT CONNECTED" label until UserAdded fills it.
        for (int i = 0; i < CarsInfoPanels.Count; i++)
            CarsInfoPanels[i].Name = SmartLocalization.LanguageManager.Instance.GetTextValue("NOT CONNECTED");

        FriendsToggle.onValueChanged.AddListener(a => {
            ShowFriends();
        });

        InvationToggle.onValueChanged.AddListener(a => {
            ShowInvations();
        });

        // This second pass runs after the friends and invitation listeners exist but before the
        // add-friends listener at 106; only QR invitations (not pending requests) select the
        // invitation tab here, and an empty friend list selects the add-friends tab.
        if (FriendsManager.QRInvitations.Count > 0)
            InvationToggle.isOn = true;
        else if (FriendsManager.AllFriends.Count == 0)
            AddFriendsToggle.isOn = true;
        else
            FriendsToggle.isOn = true;

        // Starting the race timer hides every seat's kick button.
        Race.onClick.AddListener(delegate {
            StartTimer();
            
            for(int i = 0; i < CarsInfoPanels.Count; i++) {
               CarsInfoPanels[i].DeleteUser.gameObject.SetActive(false);
            }
        });

        Chat.onClick.AddListener(() => OnChat());
        ChatActive.onClick.AddListener(() => OnChat());

        // Strips single quotes, double quotes and backticks before searching, so "O'Neil" is sent
        // as "ONeil"; the button stays disabled and the spinner visible until RefreshPanels runs
        // in the Search state.
        SearchFriendsBtn.onClick.AddListener(() => {
            FBbat.SetActive(false);
            firstSearch = false;
            Name.text = Name.text.Replace("'", string.Empty);
            Name.text = Name.text.Replace("\"", string.Empty);
            Name.text = Name.text.Replace("`", string.Empty);
            SearchFriends(Name.text);
            SearchFriendsBtn.interactable = false;
            SearchFriendsLoading.SetActive(true);
            SearchNotResult.SetActive(false);
        });

        // Re-entering the search tab resets firstSearch, so the "no result" notice does not
        // reappear until a new search returns nothing.
        AddFriendsToggle.onValueChanged.AddListener(a => {
            firstSearch = true;
            ShowSearch();
        });

        // The invite button is optional in the scene; without it no listener is attached.
        if (btnFriendsInvite != null)
            btnFriendsInvite.onClick.AddListener(FbInvite);

        SearchNotResult.SetActive(false);
    }

    /// <summary>
    /// Makes the chat analytics event fire at most once per instance of this view.
    /// </summary>
    private bool chatEventSended = false;
    public void OnChat() {
        // Both chat buttons are hidden first, then exactly one is shown: ChatActive when
        // Show_Hide_Func returns true, Chat when it returns false.
        Chat.transform.parent.gameObject.SetActive(false);
        ChatActive.transform.parent.gameObject.SetActive(false);

        if (!ChatViewFriends.instance.Show_Hide_Func())
            Chat.transform.parent.gameObject.SetActive(true);
        else
            ChatActive.transform.parent.gameObject.SetActive(true);

        if(!chatEventSended) {
            chatEventSended = true;
            AnalyticsManager.LogEvent(AnalyticsEvent.Category.chat, AnalyticsEvent.Action.entered, "");
        }
    }

    /// <summary>
    /// Sent invites are forgotten on every enable, before base.OnEnable, so invite buttons start
    /// interactable again.
    /// </summary>
    protected override void OnEnable() {
        FriendsSendetInvite.Clear();
        base.OnEnable();
        SearchFriendsLoading.SetActive(false);
        SearchNotResult.SetActive(false);
        // Subscribed here and removed in OnDisable, so the handler is attached once per enabled
        // period.
        FriendsManager.OnFriendQRInvitationDecline += friendInvitationDecline;
        firstSearch = true;
        FBbat.SetActive(true);
        ExtensionMethods.AchivementsInfo.ReplaseProgress("Friendly", FriendsInfo.Count);
        // Added on each enable and cleared with RemoveAllListeners in OnDisable, which keeps the
        // listener from stacking.
        FBbutNoFriends.onClick.AddListener(FbInvite);
        FBbutNoFriends.transform.parent.gameObject.SetActive(false);
    }

    public override void OnDisable() {
        FBbutNoFriends.onClick.RemoveAllListeners();
        base.OnDisable();
        FriendsManager.OnFriendQRInvitationDecline -= friendInvitationDecline;
        ExtensionMethods.AchivementsInfo.ReplaseProgress("Friendly", FriendsInfo.Count);
    }

    /// <summary>
    /// Re-enables the invite button on the row whose ID matches the decliner and drops the first
    /// matching entry from FriendsSendetInvite, so later Friends refreshes also leave that button
    /// interactable.
    /// </summary>
    private void friendInvitationDecline(Friend f) {
        for (int i = 0; i < FriendsInfo.Count; i++) {
            if (FriendsInfo[i].ID == f.Id) {
                FriendsInfo[i].Invite.interactable = true;
                for (int j = 0; j < FriendsSendetInvite.Count; j++) {
                    if (FriendsSendetInvite[j].Id == f.Id) {
                        FriendsSendetInvite.RemoveAt(j);
                        break;
                    }
                }
            }
        }
    }

    public override void ShowSearch() {
        base.ShowSearch();
        Name.text = string.Empty;

        FriendsObj.SetActive(false);
        InvationsObj.SetActive(false);
        AddFriendsObj.SetActive(true);
    }

    public override void ShowFriends() {
        base.ShowFriends();

        FriendsObj.SetActive(true);
        InvationsObj.SetActive(false);
        AddFriendsObj.SetActive(false);
    }

    public override void ShowInvations() {
        base.ShowInvations();

        FriendsObj.SetActive(false);
        InvationsObj.SetActive(true);
        AddFriendsObj.SetActive(false);
    }

    /// <summary>
    /// Race is enabled only for the host (isMain) with at least two occupied seats, e.g. host plus
    /// one guest gives count 2 and enables it.
    /// </summary>
    public override void RefreshInfo() {
        base.RefreshInfo();
        int count = 0;
        for (int i = 0; i < CarsInfoPanels.Count; i++) {
            if (!CarsInfoPanels[i].isEmpty) {
                count++;
            }
        }

        Race.interactable = (isMain && count > 1);
        // The expression reduces to !isMain whatever count is: the hint is shown to guests and
        // hidden for the host.
        TxtForFreands.SetActive((!isMain || count <= 1) && !isMain);

        RefreshPanels();
    }

    /// <summary>
    /// The no-friends prompt is hidden first and only re-shown by RefreshPanel when the Friends
    /// state has an empty list.
    /// </summary>
    private void RefreshPanels() {

        FBbutNoFriends.transform.parent.gameObject.SetActive(false);

        if (CurrentState == State.Friends)
            RefreshPanel(FriendPanel, FriendsInfo, Friends);

        if (QRRequestFriend <= 0)
            QRMarker.SetActive(QRInvations.Count > 0);
        InviteMarker.SetActive(Pendings.Count > 0);

        if (CurrentState == State.Invations || CurrentState == State.Pendings) {
            CurrentState = State.Invations;
            HaveInvation.SetActive(QRInvations.Count <= 0);
            HavePending.SetActive(Pendings.Count <= 0);
            RefreshPanel(InvationPanel, InvationsInfo, QRInvations);
            RefreshPanel(PendingPanel, PendingsInfo, Pendings);
        }

        // Search results arriving here end the loading phase; "no result" and the Facebook prompt
        // appear only when a user-started search returned nothing.
        if (CurrentState == State.Search) {
            RefreshPanel(SearchPanel, SearchInfo, SearchRes);
            SearchFriendsBtn.interactable = true;
            SearchFriendsLoading.SetActive(false);
            if (SearchRes.Count == 0 && !firstSearch) {
                SearchNotResult.SetActive(true);
                FBbat.SetActive(true);
            }

            for (int i = 0; i < SearchInfo.Count; i++)
                SearchInfo[i].Invite.interactable = true;
        }

        // Drops QR invitations from users already in the room; after a removal j is reset to -1 so
        // the scan restarts on the shifted list, e.g. invitations [7, 9] with user 7 in the room
        // become [9], and 9 is then checked against every user.
        for (int i = 0; i < FriendsManager.QRInvitations.Count; i++) {
            for (int j = 0; j < usersInRoom.Count && i < FriendsManager.QRInvitations.Count; j++) {
                if (usersInRoom[j].ID == FriendsManager.QRInvitations[i].Id) {
                    FriendsManager.QRInvitations.RemoveAll(u => u.Id == usersInRoom[j].ID);
                    j = -1;
                }
            }
        }
    }

    /// <summary>
    /// Fills innerPanels from friendList using friendPanelInstance as a hidden template; the pool
    /// only grows, and rows past friendList.Count stay hidden.
    /// </summary>
    private void RefreshPanel(FriendPanel friendPanelInstance, List<FriendPanel> innerPanels, List<Friend> friendList) {
        friendPanelInstance.gameObject.SetActive(false);
        for (int i = 0; i < innerPanels.Count; i++)
            innerPanels[i].gameObject.SetActive(false);

        for (int i = 0; i < friendList.Count; i++) {
            if (innerPanels.Count <= i) {
                // The template is briefly activated so the clone is instantiated from an active
                // object, then both are hidden again; the clone is parented beside the template
                // and takes its scale.
                friendPanelInstance.gameObject.SetActive(true);
                GameObject clone = Instantiate(friendPanelInstance.gameObject);
                clone.transform.SetParent(friendPanelInstance.transform.parent);
                clone.transform.localPosition = Vector2.zero;
                clone.transform.localScale = friendPanelInstance.transform.localScale;
                innerPanels.Add(clone.GetComponent<FriendPanel>());
                clone.gameObject.SetActive(false);
                friendPanelInstance.gameObject.SetActive(false);
            }
            innerPanels[i].ID = friendList[i].Id;
            innerPanels[i].NickName.text = friendList[i].Nickname;
            if (friendList[i].texture != null)
                innerPanels[i].Icon.texture = friendList[i].texture;
            else {
                // Friends without a loaded texture show the template's icon until an avatar
                // arrives.
                innerPanels[i].Icon.texture = friendPanelInstance.Icon.texture;
            }

            if (innerPanels[i].Position != null)
                innerPanels[i].Position.text = (i + 1).ToString();
            innerPanels[i].NickName.text = friendList[i].Nickname;

            // A rank of 0 hides the rank's parent object, so unranked users show no rank badge.
            if (innerPanels[i].Rank != null) {
                innerPanels[i].Rank.transform.parent.gameObject.SetActive(true);
                if (friendList[i].Rank != 0)
                    innerPanels[i].Rank.text = friendList[i].Rank.ToString();
                else
                    innerPanels[i].Rank.transform.parent.gameObject.SetActive(false);
            }

            innerPanels[i].SetState(friendList[i].State == FriendState.Online ? true : false);
            switch (CurrentState) {
                case State.none: {
                        break;
                    }
                // An invite is clickable only for friends not in the lobby and not already
                // invited, and visible only while fewer than 4 users are in the room; with 4 users
                // it is hidden on every row.
                case State.Friends: {
                        bool inLobby = usersInRoom.Find(u => u.ID == friendList[i].Id) != null ? true : false;
                        innerPanels[i].Invite.interactable = (!inLobby && !FriendsSendetInvite.Contains(friendList[i]));
                        innerPanels[i].Invite.gameObject.SetActive((usersInRoom.Count < 4 && !inLobby)); 
                        AddInviteRequestBtnListener(innerPanels[i].Invite, i);
                        AddDeleteFriendListener(innerPanels[i].Delice, i);
                        break;
                    }
                case State.Invations: {
                        AddAcceptInvation(innerPanels[i].Invite, i);
                        AddDeclineInvation(innerPanels[i].Delice, i);
                        break;
                    }
                case State.Search: {
                        AddInviteToFriedndsBtn(innerPanels[i].Invite, i);
                        innerPanels[i].Invite.interactable = true;
                        break;
                    }
                case State.Pendings: {
                        AddRequestAcceptBtnListener(innerPanels[i].Invite, i);
                        AddRequestDeliceBtnListener(innerPanels[i].Delice, i);
                        break;
                    }
            }
            innerPanels[i].gameObject.SetActive(true);
        }

        // Shows the no-friends prompt when the Friends tab has an empty list.
        if (CurrentState == State.Friends && friendList.Count <= 0)
            FBbutNoFriends.transform.parent.gameObject.SetActive(true);

        // After the invitation rows are bound, the state is switched to Pendings and the pending
        // rows are refreshed, so one call refreshes both lists.
        if(CurrentState == State.Invations) {
            CurrentState = State.Pendings;
            RefreshPanel(PendingPanel, PendingsInfo, Pendings);
        }
        else if(CurrentState == State.Invations)
            CurrentState = State.Invations;

        // Any friend still lacking a texture starts a LoadAvatars coroutine with argument 1.
        if (friendList.FindAll(f => f.texture == null).Count > 0)
            StartCoroutine(LoadAvatars(1));
    }

    /// <summary>
    /// Rows are reused across refreshes, so each binder clears old listeners first; the captured
    /// index is read from the list at click time, not at bind time.
    /// </summary>
    public void AddDeleteFriendListener(Button btn, int f) {
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(delegate {
            DeleteFriend(Friends[f]);
        });
    }

    public void AddInviteRequestBtnListener(Button btn, int f) {
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(delegate {
            SendInvite(Friends[f], btn);
        });
    }

    public void AddAcceptInvation(Button btn, int f) {
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(delegate {
            AcceptInvite(QRInvations[f]);
        });
    }

    public void AddDeclineInvation(Button btn, int f) {
        if (btn != null) {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(delegate {
                DeclineInvite(QRInvations[f]);
            });
        }
    }

    /// <summary>
    /// The button disables itself on click; a later refresh in the Search state makes every search
    /// row interactable again.
    /// </summary>
    public void AddInviteToFriedndsBtn(Button btn, int f) {
        if (btn != null) {
            btn.interactable = true;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(delegate {
                btn.interactable = false;
                AddFriend(SearchRes[f]);
            });
        }
    }

    /// <summary>
    /// Binds only when the pending entry at index i is not null.
    /// </summary>
    public void AddRequestAcceptBtnListener(Button btn, int i) {
        if (btn != null && Pendings[i] != null) {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(delegate {
                AcceptRequest(Pendings[i]);
            });
        }
    }

    public void AddRequestDeliceBtnListener(Button btn, int i) {
        if (btn != null && Pendings[i] != null) {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(delegate {
                DeliceRequest(Pendings[i]);
            });
        }
    }

    /// <summary>
    /// Ignores calls with no texture and a negative id; otherwise a missing texture is replaced by
    /// DefaultIcons.Avatars[id], which needs id to be a valid index there.
    /// </summary>
    public override void SetAvatar(string name, int id, Texture2D t) {
        if (t == null && id < 0) {
            return;
        }
        base.SetAvatar(name, id, t);

        if (t == null) { //set default avatar
            t = ExtensionMethods.DefaultIcons.Avatars[id];
        }

        // Matches by Name in all four lists and updates the row at the same index, skipping rows
        // the pool has not created yet.
        for (int i = 0; i < Friends.Count; i++) {
            if (Friends[i].Name == name) {
                if (FriendsInfo.Count > i)
                    FriendsInfo[i].Icon.texture = t;
            }
        }

        for (int i = 0; i < QRInvations.Count; i++) {
            if (QRInvations[i].Name == name) {
                if (InvationsInfo.Count > i)
                    InvationsInfo[i].Icon.texture = t;
            }
        }

        for (int i = 0; i < Pendings.Count; i++) {
            if (Pendings[i].Name == name) {
                if (PendingsInfo.Count > i)
                    PendingsInfo[i].Icon.texture = t;
            }
        }

        for (int i = 0; i < SearchRes.Count; i++) {
            if (SearchRes[i].Name == name) {
                if (SearchInfo.Count > i)
                    SearchInfo[i].Icon.texture = t;
            }
        }
    }

    /// <summary>
    /// Same name-matching pattern as SetAvatar, updating each matching row's nickname in all four
    /// lists.
    /// </summary>
    public override void OnUserChangeName(Friend f) {
        base.OnUserChangeName(f);
        for (int i = 0; i < Friends.Count; i++) {
            if (Friends[i].Name == f.Name) {
                if (FriendsInfo.Count > i)
                    FriendsInfo[i].NickName.text = f.Nickname;
            }
        }

        for (int i = 0; i < QRInvations.Count; i++) {
            if (QRInvations[i].Name == f.Name) {
                if (InvationsInfo.Count > i)
                    InvationsInfo[i].NickName.text = f.Nickname;
            }
        }

        for (int i = 0; i < SearchRes.Count; i++) {
            if (SearchRes[i].Name == f.Name) {
                if (SearchInfo.Count > i)
                    SearchInfo[i].NickName.text = f.Nickname;
            }
        }

        for (int i = 0; i < Pendings.Count; i++) {
            if (Pendings[i].Name == f.Name) {
                if (PendingsInfo.Count > i)
                    PendingsInfo[i].NickName.text = f.Nickname;
            }
        }
    }

    /// <summary>
    /// Reuses the seat already holding u.ID, otherwise takes the first empty seat; total counts
    /// occupied seats plus the new one, e.g. one occupied seat and a new user gives 2.
    /// </summary>
    public override void UserAdded(MPUser u) {
        int total = 0;
        FriendLobbyPanel userPanel = null;

        CarsInfoPanels.ForEach(delegate (FriendLobbyPanel carPanel) {
            //if panel with our id for instance exist refresh it with new one
            if (!carPanel.isEmpty && carPanel.ID == u.ID) {
                userPanel = carPanel;
            }
            total = total + (carPanel.isEmpty ? 0 : 1);
        });

        if (userPanel == null) //if panel for our user is not exist, found any empty carpanel and use it
        {
            userPanel = CarsInfoPanels.Find(p => p.isEmpty);
            total++;
        }


        // Throws when every seat is occupied by other users.
        if (userPanel == null) {
            throw new Exception("Error! not found any empty car panel!");
        }

        userPanel.CarPlace.gameObject.SetActive(true);
        userPanel.ID = u.ID;
        userPanel.Name = u.Name;
        // The first tuning entry is the car number; GetOnlyTuning derives the tuning passed to the
        // panel and to UserChangedCar.
        userPanel.CarNum = u.tuning[0];
        userPanel.MyPodium.SetActive(u.ID == ProgressManager.locinfo.playerID ? true : false);
        userPanel.DefPodium.SetActive(!(u.ID == ProgressManager.locinfo.playerID) ? true : false);
        userPanel.Tuning = GetOnlyTuning(u.tuning);
        // The kick button appears only for the host and never on the local player's own seat.
        userPanel.DeleteUser.gameObject.SetActive(isMain && !(u.ID == ProgressManager.locinfo.playerID) );
        if (userPanel.DeleteUser.gameObject.activeSelf)
            AddDeleteUserListener(userPanel.DeleteUser, u.ID);
        UserChangedCar(u.ID, u.tuning[0], GetOnlyTuning(u.tuning));
        userPanel.isEmpty = false;
        base.UserAdded(u);

        // Uses the same host-and-at-least-two rule as RefreshInfo, applied to total.
        Race.interactable = (isMain && total > 1);
        TxtForFreands.SetActive((!isMain || total <= 1) && !isMain);
        chetSetPositions();
    }

    /// <summary>
    /// Maps each occupied seat's user ID to its world position for the chat view; two occupied
    /// seats with the same ID would make Dictionary.Add throw.
    /// </summary>
    void chetSetPositions() {
        Dictionary<int, Vector2> positions = new Dictionary<int,Vector2>();
        CarsInfoPanels.ForEach(delegate(FriendLobbyPanel carPanel) {
            if (!carPanel.isEmpty) {
                positions.Add(carPanel.ID, carPanel.transform.position);
            }
        });

        ChatViewFriends.instance.Init(positions);
    }

    public override void RefreshPanelFriends() {
        RefreshPanel(FriendPanel, FriendsInfo, Friends);
    }

    /// <summary>
    /// Renames only occupied seats holding that id.
    /// </summary>
    public override void OnName(int id, string t) {
        base.OnName(id, t);
        for (int i = 0; i < CarsInfoPanels.Count; i++) {
            if (CarsInfoPanels[i].ID == id && !CarsInfoPanels[i].isEmpty)
                CarsInfoPanels[i].Name = t;
        }
    }

    /// <summary>
    /// An invite from a user already seated is ignored; otherwise the screen returns to the Friends
    /// tab through a simulated pointer click plus setting isOn.
    /// </summary>
    public override void AcceptInvite(Friend f) {
        for (int i = 0; i < CarsInfoPanels.Count; i++) {
            if (CarsInfoPanels[i].isEmpty == false && CarsInfoPanels[i].ID == f.Id) {
                return;
            }
        }
        base.AcceptInvite(f);
        CurrentState = State.Friends;

        PointerEventData pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(FriendsToggle.gameObject, pointer, ExecuteEvents.pointerClickHandler);
        FriendsToggle.isOn = true;
    }

    /// <summary>
    /// When the local player leaves, every seat, including their own, is reset to empty.
    /// </summary>
    protected override void OnUserExitLobby(int userID) {
        FriendsSendetInvite.RemoveAll(f => f.Id == userID);
        base.OnUserExitLobby(userID);

        if (userID == ProgressManager.locinfo.playerID) {
            for (int i = 0; i < CarsInfoPanels.Count; i++) {
                CarsInfoPanels[i].MyPodium.SetActive(false);
                CarsInfoPanels[i].DefPodium.SetActive(true);
                CarsInfoPanels[i].Name = SmartLocalization.LanguageManager.Instance.GetTextValue("NOT CONNECTED");
                CarsInfoPanels[i].CarPlace.gameObject.SetActive(false);
                CarsInfoPanels[i].DeleteUser.gameObject.SetActive(false);
                CarsInfoPanels[i].isEmpty = true;
            }
        }
        chetSetPositions();
    }

    public void AddDeleteUserListener(Button b, int id) {
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() => {
            KickUser(id);
        });
    }

    /// <summary>
    /// Clears every seat whose ID matches, then notifies the base class and republishes positions.
    /// </summary>
    public override void UserDeleted(int id) {
        for (int i = 0; i < CarsInfoPanels.Count; i++) {
            if (CarsInfoPanels[i].ID == id) {
                CarsInfoPanels[i].MyPodium.SetActive(false);
                CarsInfoPanels[i].DefPodium.SetActive(true);
                CarsInfoPanels[i].Name = SmartLocalization.LanguageManager.Instance.GetTextValue("NOT CONNECTED");
                CarsInfoPanels[i].CarPlace.gameObject.SetActive(false);
                CarsInfoPanels[i].DeleteUser.gameObject.SetActive(false);
                CarsInfoPanels[i].isEmpty = true;
            }
        }
        base.UserDeleted(id);
        chetSetPositions();
    }

    /// <summary>
    /// On a kick, a departed inviter or state none, every seat not holding the local player is
    /// cleared; a kick also reveals the invite button on every friend row.
    /// </summary>
    public override void OnInvitationError(Friend f, InvitationState s) {
        if (s == InvitationState.Kicked || s == InvitationState.InviterHasGone || s == InvitationState.none) {
            for (int i = 0; i < CarsInfoPanels.Count; i++) {
                if (CarsInfoPanels[i].ID != ProgressManager.locinfo.playerID) {
                    CarsInfoPanels[i].MyPodium.SetActive(false);
                    CarsInfoPanels[i].DefPodium.SetActive(true);
                    CarsInfoPanels[i].Name = SmartLocalization.LanguageManager.Instance.GetTextValue("NOT CONNECTED");
                    CarsInfoPanels[i].CarPlace.gameObject.SetActive(false);
                    CarsInfoPanels[i].isEmpty = true;
                }
            }

            if (s == InvitationState.Kicked) {
                for (int i = 0; i < FriendsInfo.Count; i++) {
                    FriendsInfo[i].Invite.gameObject.SetActive(true);
                }
            }
        }
        base.OnInvitationError(f, s);
        chetSetPositions();
    }

    /// <summary>
    /// Updates the car number and icon on each seat holding that id.
    /// </summary>
    public override void UserChangedCar(int id, int car, int[] tuning) {
        for (int i = 0; i < CarsInfoPanels.Count; i++) {
            if (CarsInfoPanels[i].ID == id) {
                CarsInfoPanels[i].CarNum = car;
                ChangeCarIco(car, tuning, CarsInfoPanels[i].CarPlace);
            }
        }
        base.UserChangedCar(id, car, tuning);
        chetSetPositions();
    }
}
