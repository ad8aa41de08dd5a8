/*
 * Asks the user to connect the phone to the internet so projects can be uploaded. Where the
 * platform supports it, a button opens the WiFi settings. An OK button hands control back to the
 * caller through onDone, passing this screen.
 */
using System;
using CyneZo;
using JalmeRia;
using RenraVo;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public class StepDisconnectThetaWifi : UiScreen
    {
        Action<SimpleUiScreen> onDone;

        public StepDisconnectThetaWifi(Action<SimpleUiScreen> onDone)
        {
            this.onDone = onDone;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var content = f.newDefaultVerticalContainer(target);

            var actionBar = f.newActionbar(ui, "Connect To Internet", TextAnchor.MiddleLeft);
            content.addChild(actionBar);

            var transparentPanel = content.addChild(f.newVerticalPanel(24, 32));
            var img = transparentPanel.addChild(f.newImage(
                "UcJobWalk/Icons/ic_laststep_wifi_white", 0.12f, null, 175));
            f.initTransformStretchMiddle(img);

            transparentPanel.addChild(f.newTextCaption($"To be viewed or shared Projects need to be " +
                $"uploaded to ZenteRio.example"));
            
            transparentPanel.addChild(f.newTextCaption($"To complete your Project, connect your phone to the " +
                $"internet and sign-up or log into your ZenteRio account."));

            var horizontalPanel = transparentPanel.addChild(f.newHorizontalPanel());
            // Without WiFi-settings support, a single 0.7 placeholder takes the place of the gap
            // and button, which keeps OK on the right in both layouts.
            if (ShareHelper.isOpenWifiSettingsSupported())
            {
                horizontalPanel.addChild(f.newPlaceholder(0.2f));
                horizontalPanel.addChild(f.newButton("OPEN WIFI SETTINGS", 0.5f, JWConstants.accentColor, a =>
                {
                    AnalyticsHelper.TrackScreenEvent(
                        nameof(StepDisconnectThetaWifi), "openWifiSettings", string.Empty);
                    ShareHelper.openWifiSettings();
                }));
                horizontalPanel.addChild(f.newPlaceholder(0.1f));
            }
            else
                horizontalPanel.addChild(f.newPlaceholder(0.7f));


            horizontalPanel.addChild(f.newButton("OK", 0.3f, JWConstants.accentColor, a =>
            {
                // The screen does not close itself here. Closing or moving on is left to onDone,
                // which receives the screen.
                onDone.InvokeIfNotNull(ui);
            }));
            horizontalPanel.addChild(f.newPlaceholder(0.1f));

            // Starts an internet check with 2.5 as its second argument. Its result callback is
            // empty, so the outcome changes nothing on this screen.
            InternetConnectionHelper.hasInternet(hasInet => { }, 2.5f);
        }
    }
}
