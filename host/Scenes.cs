// The five scenes by build index, registered with the stand-in player; the loader and loading scenes, and the parts title, map and game share.
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace Host
{
    public static class Scenes
    {
        public const int GameLoader = 0, Title = 1, StageSelect = 2, Game = 3, Loading = 4;

        /// <summary>The attProperty of the loader's FileFromS3DonwLoader (the content folder on the file host).</summary>
        public const string ContentProperty = "levels";

        public static void Register()
        {
            Player.RegisterScene(GameLoader, "GameLoader", BuildGameLoader);
            Player.RegisterScene(Title, "Title", TitleScene.Build);
            Player.RegisterScene(StageSelect, "StageSelect", MapScene.Build);
            Player.RegisterScene(Game, "Game", GameScene.Build);
            Player.RegisterScene(Loading, "Loading", BuildLoading);
        }

        /// <summary>Scene 0: the loader starts the services, then loads the title.</summary>
        public static void BuildGameLoader()
        {
            Ui.Root("Main Camera", typeof(Camera));
            Ui.Root("GameLoader", typeof(GameLoader));
            var s3 = Ui.Root("FileFromS3DonwLoader", typeof(FileFromS3DonwLoader)).GetComponent<FileFromS3DonwLoader>();
            s3.attProperty = ContentProperty;
            s3.baseVersion = "1";
            // Nothing in the game calls the downloader; it stays loaded so a caller can start a download from any scene.
            UnityEngine.Object.DontDestroyOnLoad(s3.gameObject);
        }

        /// <summary>Scene 4: tips and a moving hand while the next scene loads.</summary>
        public static void BuildLoading()
        {
            Ui.Root("Main Camera", typeof(Camera));
            Transform canvas = Canvas();
            Transform show = Ui.Child(canvas, "show_objs").transform;
            GameObject[] tips = new GameObject[3];
            for (int i = 0; i < tips.Length; i++)
                tips[i] = Ui.Child(show, "tip" + (i + 1) + ":Text");
            GameObject hand = Ui.At(Ui.Child(show, "hand:Image"), -45, -300);
            GameObject fade = Ui.Size(Ui.Child(canvas, "fade_overlay:Image,off"), 1080, 1920);

            var lm = Ui.Root("LoadingScreenManager", typeof(LoadingScreenManager)).GetComponent<LoadingScreenManager>();
            lm.objTips = tips;
            lm.objShowObjs = show.gameObject;
            lm.objHand = hand;
            lm.fadeOverlay = fade.GetComponent<Image>();
            lm.waitOnLoadEnd = 1f;
            lm.fadeDuration = 0.3f;
            lm.loadThreadPriority = UnityEngine.ThreadPriority.Normal;
        }

        /// <summary>The UI root: a 1080×1920 rectangle at the world origin (the camera maps world to screen 1:1).</summary>
        public static Transform Canvas()
        {
            return Ui.Size(Ui.Root("Canvas"), 1080, 1920).transform;
        }

        /// <summary>What title, map and game share: WindowManager with its backdrop, ShareControl on the
        /// managers object, and the settings menu (SettingManager with its Animator and disabled overlays).</summary>
        public static void Services(Transform canvas, GameObject managers)
        {
            GameObject backdrop = Ui.Size(Ui.Child(canvas, "window_bg:Image,off"), 1080, 1920);
            var wm = managers.AddComponent<WindowManager>();
            wm.bBackGround = backdrop;
            managers.AddComponent<ShareControl>();

            GameObject alpha = Ui.Size(Ui.Child(canvas, "setting_alpha:Image,off"), 1080, 1920);
            GameObject menu = Ui.At(Ui.Make("setting_menu", canvas, typeof(Animator)), 440, 860);
            Ui.Children(menu.transform, "bnt_setting:Button", "bnt_bgsound:Button", "bnt_bgsound/disable:off",
                "bnt_effectsound:Button", "bnt_effectsound/disable:off", "bnt_notification:Button", "bnt_notification/disable:off");
            var sm = menu.AddComponent<SettingManager>();
            sm.objAlpha = alpha;
            sm.objMenuBGDisable = Ui.Go(menu.transform, "bnt_bgsound/disable");
            sm.objMenuEffectDisable = Ui.Go(menu.transform, "bnt_effectsound/disable");
            sm.objMenuNotiDisable = Ui.Go(menu.transform, "bnt_notification/disable");
            Ui.OnClick(menu.transform, "bnt_setting", sm.ToggleMenu);
            Ui.OnClick(menu.transform, "bnt_bgsound", sm.ToggleBGSound);
            Ui.OnClick(menu.transform, "bnt_effectsound", sm.ToggleEffectSound);
            Ui.OnClick(menu.transform, "bnt_notification", sm.ToggleNotification);
        }

        /// <summary>A window's close button wired to WindowManager.CloseWindow.</summary>
        public static void CloseButton(GameObject window, string name = "bnt_close")
        {
            Ui.OnClick(Ui.Child(window.transform, name + ":Button"), () => WindowManager.Instance.CloseWindow());
        }

        /// <summary>The jewel shop's IAP buttons, named as RiverPurchaseManager's items.</summary>
        public static readonly string[] IapItems = { "bronze_pack", "silver_pack", "iron_pack", "gold_pack", "plantinum_pack", "extra_pack", "start_pack" };
    }
}
