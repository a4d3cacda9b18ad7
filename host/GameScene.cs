// Scene 3, Game: GamePlay (with its numbers, prefabs and sprites), Map, UIManager and its windows, the board containers at the world origin, boosters, FPSDisplay.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the Game scene in code and assigns what it creates to the public fields of GamePlay
    /// and UIManager. Commands relies on some of these values: it reads mainCamera and prefab_items
    /// to turn squares into screen points, SQUARE_WIDTH and the drag thresholds to size drags, and
    /// the buttons it clicks.
    /// </summary>
    public static class GameScene
    {
        /// <summary>Board geometry: squares are SQUARE_WIDTH × SQUARE_HEIGHT, the 8×8 board starts at MAP_INIT_X/Y.</summary>
        public const int SquareSize = 80, MapInit = -280;

        /// <summary>The booster keys; each booster button's parent is named after its key.</summary>
        public static readonly string[] Boosters = { "item_plus1", "item_spoon", "item_cane", "item_pudding" };

        /// <summary>
        /// The order of steps matters: SetArt must run before BuildPrefabs, which reads
        /// gp.spritePuzzle and gp.spriteSquare[2]. The UI builders only assign fields on gp and ui,
        /// so they come after both components are added.
        /// </summary>
        public static void Build()
        {
            var cam = Ui.Root("Main Camera", typeof(Camera)).GetComponent<Camera>();
            Transform canvas = Scenes.Canvas();
            GameObject managers = Ui.Root("GameManager");
            // Scenes.Services runs before GamePlay, UIManager and Map are added to the same
            // GameManager object.
            Scenes.Services(canvas, managers);
            var gp = managers.AddComponent<GamePlay>();
            var ui = managers.AddComponent<UIManager>();
            managers.AddComponent<Map>();
            Ui.Root("FPSDisplay", typeof(FPSDisplay));

            // Commands.SquareScreenPos projects board points through this camera with
            // WorldToScreenPoint.
            gp.mainCamera = cam;
            SetNumbers(gp);
            SetArt(gp, ui);

            GameObject bgParent = Ui.Size(Ui.Child(canvas, "bg"), 1080, 1920);
            gp.imgBackGround = Ui.Size(Ui.Child(bgParent.transform, "imgBackGround:Image"), 1200, 2100).GetComponent<Image>();

            BuildTop(canvas, gp, ui);
            BuildBoard(gp);
            BuildBoosters(canvas, gp);
            ui.alpha_item = Ui.Size(Ui.Child(canvas, "alpha_item:Image,off"), 1080, 1920);
            ui.imgNoMatchMore = Ui.Child(canvas, "imgNoMatchMore:Image,off");
            gp.objCombo = Ui.Child(canvas, "combo:Image,Animator,off");
            BuildWindows(canvas, gp, ui);
            BuildPrefabs(gp);
        }

        // The numbers the inspector sets: sizes, scales, timings, scores, hint and drag settings.
        static void SetNumbers(GamePlay gp)
        {
            // The bonus scores rise with the size of the match: 3 → 30, 4 → 60, cross → 90, 5 →
            // 120, on top of normalScore 10.
            gp.ItemKindCount = 6;
            gp.normalScore = 10;
            gp.bonusScore3Puzzle = 30;
            gp.bonusScore4Puzzle = 60;
            gp.bonusScoreCrossPuzzle = 90;
            gp.bonusScore5Puzzle = 120;
            gp.Scale_ItemX = gp.Scale_ItemY = 1;
            gp.Scale_ObstacleX = gp.Scale_ObstacleY = 1;
            gp.Scale_Mission_ItemX = gp.Scale_Mission_ItemY = 1;
            gp.Scale_BackGroundX = gp.Scale_BackGroundY = 1;
            gp.Scale_Effect_ItemX = gp.Scale_Effect_ItemY = 1;
            // Commands.Drag moves max(SQUARE_WIDTH, threshold + 1) pixels, here max(80, 31) = 80,
            // so a drag always ends one full square away.
            gp.SQUARE_WIDTH = gp.SQUARE_HEIGHT = SquareSize;
            // From a start of -280 with 80-pixel squares, the eighth column sits at -280 + 7 × 80
            // = 280, so the 8×8 board is symmetric about the origin.
            gp.MAP_INIT_X = gp.MAP_INIT_Y = MapInit;
            gp.ItemDragThresholdX = gp.ItemDragThresholdY = 30;
            gp.TestAnimationTime = 0.05f;
            gp.ItemMoveSpeed = 0.2f;
            gp.ItemDropSpeed = 0.2f;
            gp.ItemRemoveAnimationTime = 0.2f;
            gp.ItemConbineGapTime = 0.1f;
            gp.SquareRemoveAnimationTime = 0.3f;
            gp.SmoothMovingGapTime = 0.02f;
            gp.BonusAnimationTime = 0.3f;
            gp.EffectLineTime = 0.3f;
            gp.Effect4AnimationGapTime = 0.1f;
            gp.Effect5AnimationGapTime = 0.2f;
            gp.Effect5AnimationTime = 0.3f;
            gp.EffectSpoonItemTime = 0.5f;
            gp.EffectBagItemTime = 0.3f;
            gp.SufflingTime = 0.5f;
            gp.GetPointTime = 0.2f;
            gp.NoMoreMatchTime = 1f;
            gp.timeHintNextMove = gp.timeMaxHintNextMove = 5;
            gp.timeRandomMove = gp.timeOutRandomMove = 7;
            // The drop style is stored as the enum's name, here "vertical", not as its value.
            gp.ItemDropStyle = Map.DropStyle.vertical.ToString();
            gp.FPS = 60;
            gp.neighborPointProbability = 30;
            gp.maxPointPerItem = 3;
        }

        static string PieceName(int type)
        {
            // Enum.IsDefined tests the integer against ItemType's values. It returns null for a
            // gap, so callers leave that slot empty.
            return Enum.IsDefined(typeof(ItemType), type) ? ((ItemType)type).ToString() : null;
        }

        static void SetArt(GamePlay gp, UIManager ui)
        {
            // The array is indexed by ItemType value, and its ten slots cover values 0 to 9. A
            // value with no ItemType member keeps a null sprite.
            gp.spritePuzzle = new Sprite[10];
            for (int i = 0; i < gp.spritePuzzle.Length; i++)
                gp.spritePuzzle[i] = PieceName(i) == null ? null : Ui.Sprite("jelly_" + PieceName(i));
            // The order matters: BuildPrefabs takes index 2, "ice", for the tile_ice prefab.
            gp.spriteSquare = Ui.Sprites("tile_light", "tile_dark", "ice");
            // Both booster sprite arrays come from the Boosters key order. Index i therefore names
            // the same booster here, in ui.spriteItems and in gp.bntItems.
            gp.sprietItems = Ui.Sprites(Boosters);
            ui.spriteItems = Ui.Sprites(Boosters);
        }

        static void BuildTop(Transform canvas, GamePlay gp, UIManager ui)
        {
            Transform top = Ui.At(Ui.Child(canvas, "top"), 0, 780).transform;
            Ui.Child(top, "top_info_mission");
            // The gauge starts 0 wide and 30 high, 120 below the top bar.
            ui.imgGuage = Ui.Size(Ui.At(Ui.Child(top, "guage/imgGuage:Image"), 0, -120), 0, 30).GetComponent<Image>();
            // MissionStar is written into and not allocated here, so GamePlay must already hold at
            // least three slots. The stars land at x = -53, 54 and 161, all at y = -120.
            for (int i = 0; i < 3; i++)
                gp.MissionStar[i] = Ui.At(Ui.Child(top, "guage/star" + (i + 1) + ":Image,off"), -160 + 107 * (i + 1), -120);
            gp.MissionStarFill = Ui.Child(top, "guage/star_fill:Image");
            ui.txtLimitAmount = Ui.At(Ui.Child(top, "txtLimitAmount:Text"), -420, 0).GetComponent<Text>();
            ui.txtStageNumber = Ui.At(Ui.Child(top, "txtStageNumber:Text"), 420, 0).GetComponent<Text>();
            ui.txtMapInfo = Ui.At(Ui.Child(top, "txtMapInfo:Text"), 420, -60).GetComponent<Text>();
        }

        // The board containers sit at the world origin with scale 1, so a square's Position is its world (and screen) point.
        static void BuildBoard(GamePlay gp)
        {
            Transform board = Ui.Root("board").transform;
            gp.prefab_square = Ui.Make("prefab_square", board).transform;
            gp.prefab_obstacle = Ui.Make("prefab_obstacle", board).transform;
            gp.prefab_items = Ui.Make("prefab_items", board).transform;
            gp.prefab_effects = Ui.Make("prefab_effects", board).transform;
            gp.prefab_happytime = Ui.Make("prefab_happytime", board).transform;
            gp.outline_cursor = Ui.Child(board, "outline_cursor:off");

            // Enum.GetNames lists the names in value order, so particleList[i] is the child named
            // after the i-th ParticleStyle.
            string[] particles = Enum.GetNames(typeof(Map.ParticleStyle));
            gp.particleList = new GameObject[particles.Length];
            for (int i = 0; i < particles.Length; i++)
                gp.particleList[i] = Ui.Child(gp.prefab_effects, particles[i] + ":off");
            // This order, spoon, cane, pudding, is the order of the last three Boosters keys.
            gp.paticleItems = new[]
            {
                Ui.Child(gp.prefab_effects, "effect_spoon:Animator,off"),
                Ui.Child(gp.prefab_effects, "effect_cane:Animator,off"),
                Ui.Child(gp.prefab_effects, "effect_pudding:Animator,off"),
            };
        }

        // Booster buttons: each Button sits under a parent named by its key, beside locking, bg_count, count and txtlocklevel.
        static void BuildBoosters(Transform canvas, GamePlay gp)
        {
            Transform bar = Ui.At(Ui.Child(canvas, "items_bar"), 0, -800).transform;
            gp.bntItems = new Button[Boosters.Length];
            for (int i = 0; i < Boosters.Length; i++)
            {
                // The four booster parents sit at x = -300, -100, 100 and 300.
                GameObject parent = Ui.At(Ui.Child(bar, Boosters[i]), -300 + 200 * i, 0);
                Ui.Children(parent.transform, "bnt:Button", "locking:Image", "bg_count:Image", "count:Tmp", "txtlocklevel:Tmp");
                gp.bntItems[i] = Ui.Get<Button>(parent.transform, "bnt");
                // parent is declared inside the loop, so each lambda captures its own object. The
                // button passes that key-named parent to ItemMode, not the button itself.
                Ui.OnClick(parent.transform, "bnt", () => gp.ItemMode(parent));
            }
        }

        static void BuildWindows(Transform canvas, GamePlay gp, UIManager ui)
        {
            Transform windows = Ui.Child(canvas, "windows").transform;
            ui.objWindowLoading = Ui.Window("window_loading", windows, "txt_loading:Text");

            ui.objWindowFail = Ui.Window("window_fail", windows, "txt_stage:Text");
            // These buttons go to GamePlay.Clicked, not to UIManager. Clicked tells them apart by
            // their object.
            GameButtons(gp, ui.objWindowFail, "fail_bnt_endgame", "fail_bnt_retry", "fail_bnt_move5", "fail_bnt_x");

            ui.objWindowEnd = Ui.Window("window_end", windows, "txt_message:Text");
            GameButtons(gp, ui.objWindowEnd, "exit_bnt_exit");
            // The end window's cancel button closes the window through UIManager instead of going
            // to GamePlay.
            Ui.OnClick(Ui.Child(ui.objWindowEnd.transform, "bnt_cancel:Button"), ui.WindowClose);

            ui.objWindowGoal = Ui.Window("window_goal", windows, "txt_goal:Text");

            ui.objWindowSuccess = Ui.Window("window_success", windows, "txt_score:Text", "txt_stage:Text", "txt_percent:Text",
                "stars/star1:Image", "stars/star2:Image", "stars/star3:Image");
            GameButtons(gp, ui.objWindowSuccess, "success_bnt_replay", "success_bnt_next", "success_bnt_share");

            ui.objWindowItemBuy = Ui.Window("window_itembuy", windows, "img_Items:Image", "txt_description:Tmp", "txt_title:Tmp",
                "txt_jewel:Tmp", "bnt_buy:Button", "bnt_buy/price:Tmp");
            // This overload looks up bnt_buy among the children that Window has just created, so
            // the name has to match the spec on the line above.
            Ui.OnClick(ui.objWindowItemBuy.transform, "bnt_buy", ui.BuyItem);
            Ui.OnClick(Ui.Child(ui.objWindowItemBuy.transform, "bnt_close:Button"), ui.WindowClose);

            ui.objWindowJewelShop = Ui.Window("window_jewelshop", windows);
            // In this scene the IAP buttons call ui.BuyJewels; MapScene wires the same names to
            // SelectController.BuyItem.
            foreach (string item in Scenes.IapItems)
                Ui.OnClick(Ui.Child(ui.objWindowJewelShop.transform, item + ":Button"), ui.BuyJewels);
            Ui.OnClick(Ui.Child(ui.objWindowJewelShop.transform, "bnt_close:Button"), ui.WindowClose);

            ui.objWindowMETestResult = Ui.Window("window_metest", windows, "txtMETestCount:Text", "txtMEWinCount:Text", "txtMEPercent:Text");
            // These lookups find the Text children created by the Window call above, so they must
            // come after it and use the same names.
            gp.txtMETestCount = Ui.Get<Text>(ui.objWindowMETestResult.transform, "txtMETestCount");
            gp.txtMEWinCount = Ui.Get<Text>(ui.objWindowMETestResult.transform, "txtMEWinCount");
            gp.txtMEPercent = Ui.Get<Text>(ui.objWindowMETestResult.transform, "txtMEPercent");

            ui.objWindowToturial = Ui.Window("window_tutorial", windows, "item_list");
            foreach (string key in Boosters)
            {
                // The "item_" prefix is stripped: "item_spoon" becomes "spoon", which gives
                // item_list/spoon/name and item_list/spoon/description.
                string name = key.Substring("item_".Length);
                Ui.Children(ui.objWindowToturial.transform, "item_list/" + name + "/name:Tmp", "item_list/" + name + "/description:Tmp");
            }
            Ui.OnClick(Ui.Child(ui.objWindowToturial.transform, "bnt_close:Button"), ui.WindowClose);

            ui.objWindowPause = Ui.Window("window_pause", windows);
            Ui.OnClick(Ui.Child(ui.objWindowPause.transform, "bnt_resume:Button"), ui.WindowClose);

            ui.objWindowHappytime = Ui.Window("window_happytime", windows, "txt_happytime:Text");
        }

        // Buttons wired as in the inspector: GamePlay.Clicked(the button's object).
        static void GameButtons(GamePlay gp, GameObject window, params string[] names)
        {
            foreach (string name in names)
                Ui.OnClick(Ui.Child(window.transform, name + ":Button"), gp.Clicked);
        }

        static GameObject Square(string name, Transform parent, params Type[] components)
        {
            // Every square-sized object is 80 × 80, the same as SQUARE_WIDTH and SQUARE_HEIGHT.
            return Ui.Size(Ui.Make(name, parent, components), SquareSize, SquareSize);
        }

        // The originals the scripts Instantiate: pieces by ItemType, crocodile layers, tiles, mission bar entries.
        static void BuildPrefabs(GamePlay gp)
        {
            Transform holder = Ui.Prefabs;
            // This array is indexed by ItemType value, like spritePuzzle. Slots whose value
            // PieceName rejects stay null.
            gp.puzzleObjects = new GameObject[10];
            for (int i = 0; i < gp.puzzleObjects.Length; i++)
            {
                if (PieceName(i) == null) continue;
                GameObject piece = Ui.Make("piece_" + PieceName(i), holder);
                GameObject item = Square("item", piece.transform, typeof(Image), typeof(Animator));
                item.tag = "items";
                // The sprite comes from gp.spritePuzzle, which is why SetArt has to run first.
                item.GetComponent<Image>().sprite = gp.spritePuzzle[i];
                // SquareSize / 4 is an integer division, 80 / 4 = 20, so the point label sits at
                // (20, -20), toward the piece's lower right.
                Ui.At(Ui.Child(piece.transform, "point:Text"), SquareSize / 4, -SquareSize / 4);
                piece.AddComponent<ItemObject>();
                gp.puzzleObjects[i] = piece;
            }

            // Index i holds crocodile_(i + 1): index 0 is crocodile_1 and index 2 is crocodile_3.
            gp.obstracleObjects = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject layer = Square("crocodile_" + (i + 1), holder, typeof(Image), typeof(Animator));
                layer.tag = "items";
                layer.GetComponent<Image>().sprite = Ui.Sprite("crocodile_" + (i + 1));
                gp.obstracleObjects[i] = layer;
            }

            GameObject tile = Square("tile_bg", holder, typeof(Image));
            // Eight border images are added, one for each side and corner, all built with the off
            // flag.
            foreach (string border in new[] { "left", "right", "up", "down", "leftdown", "lefttop", "rightdown", "righttop" })
                Ui.Child(tile.transform, border + ":Image,off");
            tile.AddComponent<SquareObject>();
            GameObject ice = Square("tile_ice", holder, typeof(Image), typeof(Rigidbody2D), typeof(Animator));
            ice.GetComponent<Image>().sprite = gp.spriteSquare[2];
            // The order is fixed: tileObjects[0] is the plain tile and tileObjects[1] is the ice
            // tile.
            gp.tileObjects = new[] { tile, ice };

            gp.Mission_top = Ui.Make("Mission_top", holder);
            // The top mission entry has the most parts: the item, the point text and the check
            // marks, with the check and x images built off.
            Ui.Children(gp.Mission_top.transform, "item:Image", "point:Text", "point_check:Text,off", "top_check:Image,off",
                "top_check/top_check:Image", "top_check_x:Image,off");
            gp.Mission_goal = Ui.Make("Mission_goal", holder);
            Ui.Children(gp.Mission_goal.transform, "item:Image", "point:Text");
            gp.Mission_fail = Ui.Make("Mission_fail", holder);
            Ui.Children(gp.Mission_fail.transform, "item:Image", "point:Text", "top_check:Image,off", "top_check_x:Image,off");
        }
    }
}
