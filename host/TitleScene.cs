// Scene 1, Title: TitleController with its buttons, version text, animated title objects and windows (exit, loading, login fail, network fail, support, update).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class TitleScene
    {
        public static void Build()
        {
            Ui.Root("Main Camera", typeof(Camera));
            Transform canvas = Scenes.Canvas();
            GameObject managers = Ui.Root("TitleManager");
            Scenes.Services(canvas, managers);
            // This finds the ShareControl that Services just added; fetched before Services, it
            // would be null.
            var share = managers.GetComponent<ShareControl>();
            var tc = managers.AddComponent<TitleController>();

            tc.objTitleObjects = new[]
            {
                Ui.At(Ui.Child(canvas, "title_logo:Image,Animator"), 0, 500).GetComponent<Animator>(),
                Ui.At(Ui.Child(canvas, "title_jelly:Image,Animator"), 0, 150).GetComponent<Animator>(),
            };
            tc.txtVersion = Ui.At(Ui.Child(canvas, "txtVersion:Text"), 400, -900).GetComponent<Text>();
            tc.objPlayBnt = Ui.At(Ui.Child(canvas, "bnt_play:Button"), 0, -300);
            tc.bntGuest = Ui.At(Ui.Child(canvas, "bnt_fblogin:Button"), 0, -500);
            // The badge is a child of the login button, so it moves and hides with that button.
            tc.objPlusJewelsFB = Ui.Child(tc.bntGuest.transform, "plus_jewels:Image");
            // The logout button takes the login button's position and starts inactive.
            tc.bntLogout = Ui.At(Ui.Child(canvas, "bnt_logout:Button,off"), 0, -500);
            Ui.OnClick(tc.objPlayBnt, tc.StartStageSelect);
            Ui.OnClick(tc.bntGuest, tc.FBLogin);
            Ui.OnClick(tc.bntLogout, tc.FaceBookLogout);

            Transform windows = Ui.Child(canvas, "windows").transform;
            tc.objWindowExit = Ui.Window("window_exit", windows, "txt_message:Text", "bnt_exit:Button");
            Ui.OnClick(tc.objWindowExit.transform, "bnt_exit", tc.GameExit);
            Scenes.CloseButton(tc.objWindowExit, "bnt_cancel");
            tc.objWindowLoading = Ui.Window("window_loading", windows, "txt_loading:Text");
            tc.objWindowFacebookFail = Ui.Window("window_facebook_fail", windows, "txt_message:Text");
            // CloseButton creates the bnt_ok child itself, since the window spec lists only the
            // message.
            Scenes.CloseButton(tc.objWindowFacebookFail, "bnt_ok");
            tc.objWindowNetworkFail = Ui.Window("window_network_fail", windows, "txt_message:Text");
            Scenes.CloseButton(tc.objWindowNetworkFail, "bnt_ok");
            tc.objWindowSupport = Ui.Window("window_support", windows, "bnt_contact:Button");
            Ui.OnClick(tc.objWindowSupport.transform, "bnt_contact", share.ContactSupport);
            Scenes.CloseButton(tc.objWindowSupport);
            tc.objWindowUpdate = Ui.Window("window_update", windows, "txt_message:Text", "bnt_update:Button");
            Ui.OnClick(tc.objWindowUpdate.transform, "bnt_update", share.ConnectEstablish);
            Scenes.CloseButton(tc.objWindowUpdate);
        }
    }
}
