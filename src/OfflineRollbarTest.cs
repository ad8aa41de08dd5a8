/*
 * When enabled, sets the Rollbar access token and environment, then starts a coroutine that logs a
 * fixed series of numbered error messages through Log.e at set intervals.
 */
using System.Collections;
using System.Collections.Generic;
using Rollbar;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class OfflineRollbarTest : MonoBehaviour
{

    public void OnEnable()
    {

        // Both settings go on the shared RollbarApi instance before the coroutine starts logging.
        RollbarApi.instance().accessToken = "YOUR_ROLLBAR_ACCESS_TOKEN";
        RollbarApi.instance().environment = "offlinerollbartest";

        StartCoroutine(createRollbarErrors());
    }

    IEnumerator createRollbarErrors()
    {
        yield return new WaitForSeconds(10);

        // Each of the 50 rounds logs ten errors tagged with the round number. Waits are 2 s
        // between errors, 30 s after the fifth, and 2 s after the tenth: 8 + 30 + 8 + 2 = 48 s per
        // round. That makes about 40 minutes after the first 10 s wait.
        for (int i = 1; i <= 50; i++)
        {
            Log.e("Offline Error1."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error2."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error3."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error4."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error5."+i);
            yield return new WaitForSeconds(30);

            Log.e("Offline Error6."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error7."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error8."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error9."+i);
            yield return new WaitForSeconds(2);
            Log.e("Offline Error10."+i);

            yield return new WaitForSeconds(2);
        }
    }

}
