/*
 * Supplies a fixed set of example tour links for construction projects, returned as a list of
 * strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CaldaDor
{
    /// <summary>
    /// Has only static members and keeps no state between calls.
    /// </summary>
    internal class ExampleHoloLists
    {
        private static string[] constructionHolos()
        {
            // Thirty detail-page links that share one host and path and differ only in the id
            // query parameter. The returned list keeps this order.
            var holoList = new string[]
                    {
                "https://www.tours.example/explore?page=details&id=4699762460721152",
                "https://www.tours.example/explore?page=details&id=5638832363929600",
                "https://www.tours.example/explore?page=details&id=6120601798311936",
                "https://www.tours.example/explore?page=details&id=5321383479345152",
                "https://www.tours.example/explore?page=details&id=4895776379502592",
                "https://www.tours.example/explore?page=details&id=5850744104157184",
                "https://www.tours.example/explore?page=details&id=4578716860547072",
                "https://www.tours.example/explore?page=details&id=5609552699457536",
                "https://www.tours.example/explore?page=details&id=6468935390068736",
                "https://www.tours.example/explore?page=details&id=5103344901160960",
                "https://www.tours.example/explore?page=details&id=6247171196190720",
                "https://www.tours.example/explore?page=details&id=6461060567531520",
                "https://www.tours.example/explore?page=details&id=4664776126889984",
                "https://www.tours.example/explore?page=details&id=5664552574255104",
                "https://www.tours.example/explore?page=details&id=6160688774905856",
                "https://www.tours.example/explore?page=details&id=5084490095394816",
                "https://www.tours.example/explore?page=details&id=4621287485865984",
                "https://www.tours.example/explore?page=details&id=5850891240341504",
                "https://www.tours.example/explore?page=details&id=5406221733462016",
                "https://www.tours.example/explore?page=details&id=5476900436705280",
                "https://www.tours.example/explore?page=details&id=4813258330472448",
                "https://www.tours.example/explore?page=details&id=4594344384266240",
                "https://www.tours.example/explore?page=details&id=5407910645465088",
                "https://www.tours.example/explore?page=details&id=6101029917556736",
                "https://www.tours.example/explore?page=details&id=5672200048738304",
                "https://www.tours.example/explore?page=details&id=6224735075565568",
                "https://www.tours.example/explore?page=details&id=5724476243181568",
                "https://www.tours.example/explore?page=details&id=5906284456968192",
                "https://www.tours.example/explore?page=details&id=5634117546803200",
                "https://www.tours.example/explore?page=details&id=5745332906360832"
            };

            // A new array is built on every call, so no two callers share it.
            return holoList;
        }

        /// <summary>
        /// ToList copies the array into a fresh List. Callers can add, remove or reorder entries
        /// without affecting later calls, and every call returns the same 30 entries in the same
        /// order.
        /// </summary>
        public static List<string> getContructionExamples()
        {
            return constructionHolos().ToList();
        }
    }
}
