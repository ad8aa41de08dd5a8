/*
 * Sends a JSON POST to the OSC command execute endpoint of a camera at a fixed local address,
 * asking it to start a session, then logs the response body or the error once the request
 * completes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TestLGCam360 : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // request
        string requestUrl = "http://192.168.43.1/osc/commands/execute";
         var requestDataStr = "{\"name\":\"camera.startSession\",\"parameters\":{}}";
         var customHeaders = new Dictionary<string, string> {
             {"Content-Type", "application/json"}
         };

        byte[] body = Encoding.UTF8.GetBytes (requestDataStr);
        // Passing a body makes WWW send a POST, and the header dictionary sets the JSON content
        // type.
        WWW w = new WWW (requestUrl, body, customHeaders);

        StartCoroutine (HandleWWW (w));
    }

    public IEnumerator HandleWWW (WWW theWWW) {
        // Yielding the WWW suspends the coroutine until the request finishes, so error and text
        // are read only after completion.
        yield return theWWW;
        if (theWWW.error == null) {
            Debug.Log(   theWWW.text);
        } else {
                Debug.Log (theWWW.error);
        }
    }
}
