// Scene 2, StageSelect: the level map (two panels of twelve levels), top and bottom bars, SelectController's windows and FBFriendManager.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the StageSelect scene in code and assigns the results to SelectController,
    /// FBFriendManager and the ShareControl found on the managers object.
    /// </summary>
    public static class MapScene
    {
        /// <summary>
        /// Two panels of twelve give 24 levels, numbered 1 to 24. The contents are 1920 × 2 = 3840
        /// high.
        /// </summary>
        public const int Panels = 2, LevelsPerPanel = 12, PanelHeight = 1920;

        /// <summary>The more-games links, one per ShareControl.UrlGames key.</summary>
        public static readonly string[] MoreGames = { "jumpingjelly", "branchspin", "shiningslots", "jellybounce", "bounce", "monkey", "eggmania" };

        public static void Build()
        {
            var cam = Ui.Root("Main Camera", typeof(Camera)).GetComponent<Camera>();
            Transform canvas = Scenes.Canvas();
            GameObject managers = Ui.Root("SelectManager");
            Scenes.Services(canvas, managers);
            // ShareControl is not added here. This relies on Scenes.Services having put one on
            // managers, because BuildWindows wires its methods directly.
            var share = managers.GetComponent<ShareControl>();
            var sc = managers.AddComponent<SelectController>();
            var fm = managers.AddComponent<FBFriendManager>();
            sc.mainCamera = cam;

            BuildMap(canvas, sc);
            BuildBars(canvas, sc);
            BuildWindows(canvas, sc, share, fm);

            string[] missions = Enum.GetNames(typeof(MissionType));
            // [1..] drops the first MissionType name in value order, so n mission types yield n −
            // 1 sprites named "mission_" plus the type name.
            sc.mission_sprite = Ui.Sprites(Array.ConvertAll(missions, m => "mission_" + m)[1..]);
            sc.objJewel = Ui.Child(Ui.Prefabs, "jewel_fly:Image");
            fm.objFBFriend = FriendPrefab();
        }

        // Levels zig-zag up each panel, three a row; SelectController sorts them by name.
        static void BuildMap(Transform canvas, SelectController sc)
        {
            GameObject scroll = Ui.Size(Ui.Child(canvas, "scrollview"), 1080, 1920);
            // The contents are as tall as all the panels stacked together.
            GameObject contents = Ui.Size(Ui.Child(scroll.transform, "contents"), 1080, PanelHeight * Panels);
            sc.objScrollView = Ui.Rect(scroll);
            sc.objContentsRect = Ui.Rect(contents);
            sc.objStages = new RectTransform[Panels];
            for (int p = 0; p < Panels; p++)
            {
                // Panel p sits at y = p × 1920: stage1 at 0 and stage2 at 1920.
                GameObject panel = Ui.Size(Ui.At(Ui.Child(contents.transform, "stage" + (p + 1)), 0, p * PanelHeight), 1080, PanelHeight);
                sc.objStages[p] = Ui.Rect(panel);
                for (int i = 0; i < LevelsPerPanel; i++)
                {
                    // The levels snake upward. Even rows run left to right and odd rows right to
                    // left: i = 3 gives row 1, col 2, and i = 5 gives row 1, col 0.
                    int row = i / 3, col = row % 2 == 0 ? i % 3 : 2 - i % 3;
                    // "D3" pads the number to three digits, as in level013, so sorting by name
                    // matches the numeric order. Positions are x ∈ {-300, 0, 300} and y ∈ {-700,
                    // -250, 200, 650} inside each panel.
                    GameObject level = Ui.At(Ui.Child(panel.transform, "level" + (p * LevelsPerPanel + i + 1).ToString("D3")), col * 300 - 300, row * 450 - 700);
                    // The Button sits on the "btn" child and not on the level object, which is why
                    // Commands.Click falls back to that child.
                    Ui.Children(level.transform, "btn:Button", "btn/txt:Text", "btn/active:Image,off",
                        "star/star1/active:Image,off", "star/star2/active:Image,off", "star/star3/active:Image,off");
                }
            }
            sc.objCursorPoint = Ui.Child(contents.transform, "cursor:Image");
        }

        static void BuildBars(Transform canvas, SelectController sc)
        {
            Transform top = Ui.At(Ui.Child(canvas, "top"), 0, 860).transform;
            sc.heartIcon = Ui.At(Ui.Child(top, "heart:Image"), -350, 0);
            sc.heartCountObj = Ui.Child(sc.heartIcon.transform, "txtHeartCount:Text").GetComponent<Text>();
            sc.heartTimeObj = Ui.Child(sc.heartIcon.transform, "txtHeartTime:Text").GetComponent<Text>();
            Ui.OnClick(Ui.Child(sc.heartIcon.transform, "heart_bnt_plus:Button"), sc.OnMenuClicked);
            GameObject jewel = Ui.At(Ui.Child(top, "jewel:Image"), 300, 0);
            sc.txtJewels = Ui.Child(jewel.transform, "txtJewels:Text").GetComponent<Text>();
            sc.objPurchsePutton = Ui.Child(jewel.transform, "bnt_jewel_plus:Button");
            // The lambda reads sc.objWindowJewelShop only when clicked. That matters because
            // BuildWindows assigns the field after BuildBars has run.
            Ui.OnClick(sc.objPurchsePutton, () => sc.WindowOpen(sc.objWindowJewelShop));
            sc.Mission_stageselect = Ui.Child(top, "Mission_stageselect");

            Transform bottom = Ui.At(Ui.Child(canvas, "bottom"), 0, -860).transform;
            Ui.OnClick(Ui.At(Ui.Child(bottom, "gocurrent:Button"), -400, 0), sc.OnMenuClicked);
            sc.bntStarterPack = Ui.At(Ui.Child(bottom, "bnt_starterpack:Button"), -250, 0);
            // Like the jewel button, these lambdas read their window fields when clicked, after
            // BuildWindows has set them.
            Ui.OnClick(sc.bntStarterPack, () => sc.WindowOpen(sc.objWindowStarterPack));
            sc.bntFBInvite = Ui.At(Ui.Child(bottom, "bnt_fbinvite:Button"), -100, 0);
            Ui.OnClick(sc.bntFBInvite, () => sc.WindowOpen(sc.objWindowInvite));
            GameObject ach = Ui.At(Ui.Child(bottom, "bnt_achievements:Button"), 50, 0);
            Ui.OnClick(ach, () => sc.WindowOpen(sc.objWindowAchievements));
            sc.objAchievementsNoti = Ui.Child(ach.transform, "noti:Image,off");
            Ui.OnClick(Ui.At(Ui.Child(bottom, "bnt_moregames:Button"), 200, 0), () => sc.WindowOpen(sc.objWindowMoregames));
            Ui.OnClick(Ui.At(Ui.Child(bottom, "bnt_support:Button"), 350, 0), () => sc.WindowOpen(sc.objWindowSupport));
            // The back button is the rightmost, at x = 450.
            Ui.OnClick(Ui.At(Ui.Child(bottom, "bnt_back:Button"), 450, 0), sc.GoToTitleScene);
        }

        static void BuildWindows(Transform canvas, SelectController sc, ShareControl share, FBFriendManager fm)
        {
            Transform windows = Ui.Child(canvas, "windows").transform;

            sc.objWindowPlay = Ui.Window("window_play", windows, "imgStageNumber:Text", "missions", "play_bnt_play:Button");
            // Six mission slots, mission1 to mission6, each get an item image and a count text.
            for (int k = 1; k <= 6; k++)
                Ui.Children(sc.objWindowPlay.transform, "missions/mission" + k + "/item:Image", "missions/mission" + k + "/count:Text");
            sc.play_stars = new GameObject[3];
            for (int k = 0; k < 3; k++)
                sc.play_stars[k] = Ui.Child(sc.objWindowPlay.transform, "play_stars/star" + (k + 1) + ":Image,off");
            // Ui.Go finds the play button that the Window spec created, so the names must match.
            Ui.OnClick(Ui.Go(sc.objWindowPlay.transform, "play_bnt_play"), sc.OnMenuClicked);
            Scenes.CloseButton(sc.objWindowPlay);

            sc.objWindowEnd = Ui.Window("window_end", windows, "txt_message:Text", "exit_bnt_exit:Button");
            Ui.OnClick(Ui.Go(sc.objWindowEnd.transform, "exit_bnt_exit"), sc.OnMenuClicked);
            // The end window's close button is named bnt_cancel instead of the default.
            Scenes.CloseButton(sc.objWindowEnd, "bnt_cancel");

            sc.objWindowChargeHeart = Ui.Window("window_heart", windows, "heart_1:Button", "heart_5:Button");
            // Both heart packs call the same BuyHearts handler.
            foreach (string h in new[] { "heart_1", "heart_5" })
                Ui.OnClick(Ui.Go(sc.objWindowChargeHeart.transform, h), sc.BuyHearts);
            Scenes.CloseButton(sc.objWindowChargeHeart);

            sc.objWindowJewelShop = Ui.Window("window_jewelshop", windows);
            foreach (string item in Scenes.IapItems)
                Ui.OnClick(Ui.Child(sc.objWindowJewelShop.transform, item + ":Button"), sc.BuyItem);
            Scenes.CloseButton(sc.objWindowJewelShop);

            sc.objWindowLoading = Ui.Window("window_loading", windows, "txt_loading:Text");

            sc.objWindowMoregames = Ui.Window("window_moregames", windows, "links");
            // Every more-games button calls the same ShareControl.ConnectMoreGame.
            foreach (string game in MoreGames)
                Ui.OnClick(Ui.Child(sc.objWindowMoregames.transform, "links/" + game + ":Button"), share.ConnectMoreGame);
            Scenes.CloseButton(sc.objWindowMoregames);

            sc.objWindowInvite = Ui.Window("window_invite", windows, "toggleSelectAll:Toggle", "scroll/contents", "bnt_invite:Button");
            // Transform.Find follows the "scroll/contents" path that Window created from its spec.
            fm.objInviteContentsParent = sc.objWindowInvite.transform.Find("scroll/contents");
            Ui.OnClick(sc.objWindowInvite.transform, "bnt_invite", fm.SendInvite);
            Scenes.CloseButton(sc.objWindowInvite);

            sc.objWindowRateus = Ui.Window("window_rateus", windows, "bnt_rate:Button");
            Ui.OnClick(sc.objWindowRateus.transform, "bnt_rate", share.ConnectEstablish);
            Scenes.CloseButton(sc.objWindowRateus);

            sc.objWindowStarterPack = Ui.Window("window_starterpack", windows, "start_pack:Button");
            Ui.OnClick(Ui.Go(sc.objWindowStarterPack.transform, "start_pack"), sc.BuyItem);
            Scenes.CloseButton(sc.objWindowStarterPack);

            sc.objWindowAchievements = Ui.Window("window_achievements", windows, "scrollrect/contents");
            Transform list = sc.objWindowAchievements.transform.Find("scrollrect/contents");
            // One entry is built per AchievementType name, named after it.
            foreach (string name in Enum.GetNames(typeof(AchievementType)))
            {
                GameObject entry = Ui.Child(list, name);
                Ui.Children(entry.transform, "Slider:Slider", "stars/star1/enabled:Image,off", "stars/star2/enabled:Image,off",
                    "stars/star3/enabled:Image,off", "bnt_claim:Button,off", "completed:Image,off", "description:Tmp", "txtProcess:Tmp", "txtJewels:Tmp");
                // entry is declared inside the loop, so each claim button passes its own
                // achievement entry to ClaimAchievements.
                Ui.OnClick(entry.transform, "bnt_claim", () => sc.ClaimAchievements(entry));
            }
            Scenes.CloseButton(sc.objWindowAchievements);

            sc.objWindowSupport = Ui.Window("window_support", windows, "bnt_contact:Button", "bnt_feedback:Button", "bnt_leaderboard:Button", "bnt_showachievements:Button");
            Ui.OnClick(sc.objWindowSupport.transform, "bnt_contact", share.ContactSupport);
            Ui.OnClick(sc.objWindowSupport.transform, "bnt_feedback", share.ContactUs);
            Ui.OnClick(sc.objWindowSupport.transform, "bnt_leaderboard", share.ShowLeaderBoard);
            Ui.OnClick(sc.objWindowSupport.transform, "bnt_showachievements", share.ShowAchivements);
            Scenes.CloseButton(sc.objWindowSupport);
        }

        // The invite list's friend entry: FBFriend finds "picture" and "name" itself; its toggle is set here.
        static GameObject FriendPrefab()
        {
            GameObject friend = Ui.Make("fb_friend", Ui.Prefabs);
            Ui.Children(friend.transform, "picture:Image", "name:Tmp", "toggle:Toggle");
            var f = friend.AddComponent<FBFriend>();
            // Only the toggle is assigned here; the Get call must use the same "toggle" name given
            // in Children above.
            f.toggle = Ui.Get<Toggle>(friend.transform, "toggle");
            return friend;
        }
    }
}
