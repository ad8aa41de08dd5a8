/*
 * On start, sends three GET requests for strings in sequence, each started from the previous
 * request's callback, and ignores the responses.
 */
using UnityEngine;
using JalmeRia;
using UnityEngine.Assertions;

public class RestTests : MonoBehaviour
{
    void Start()
    {
        var rest = new Rest(30000, false);
        rest.get<string>("https://www.facebook.com", (r1) =>
        {
            var rest2 = new Rest(30000, false);
            rest2.get<string>("https://www.google.com", (r2) =>
            {
                var rest3 = new Rest(30000, false);
                rest3.get<string>("https://www.twitter.com", (r3) =>
                {
                    return;
                });

                return;
            });
            return;
        });
    }
}
