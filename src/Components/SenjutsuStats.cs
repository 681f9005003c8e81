/*
 * Tallies Senjutsu spending, with Rasengan at index 0 and the Special at index 1, along with the
 * total points gathered. Report turns these into one text line.
 */
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    public static class SenjutsuStats
    {
        static readonly int[] casts = new int[2];
        static readonly int[] points = new int[2];
        static float gathered;

        public static void Count(int spent, bool special)
        {
            int i = special ? 1 : 0;
            casts[i]++;
            points[i] += spent;
        }

        public static void Gathered(float amount)
        {
            gathered += amount;
        }

        public static string Report()
        {
            string line = "\n    senjutsu cashed: Rasengan " + Line(0)
                          + "; Special " + Line(1) + "; gathered " + gathered.ToString("0") + ";";
            // Report zeroes every tally, so each line covers only the spending since the previous
            // report.
            casts[0] = casts[1] = points[0] = points[1] = 0;
            gathered = 0f;
            return line;
        }

        static string Line(int art)
        {
            // Max(1, casts) avoids dividing by zero: no casts prints an average of 0.0, and 3
            // casts spending 10 points prints 3.3.
            return casts[art] + "x, " + points[art] + " points (avg "
                   + ((float)points[art] / Mathf.Max(1, casts[art])).ToString("0.0") + ")";
        }
    }
}
