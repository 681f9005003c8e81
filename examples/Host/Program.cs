// The example host: turns each argument into one call of the host driver and prints what changed after it.
using System;
using System.Globalization;
using Host;
using UnityEngine;

var driver = Driver.Load(typeof(NarutoSageMod.NarutoSagePlugin));
int seen = 0;
void Report(string step)
{
    Console.WriteLine($"== {step}");
    for (; seen < driver.Log.Count; seen++) Console.WriteLine("  " + driver.Log[seen]);
}
Report("load");
foreach (var arg in args)
{
    var parts = arg.Split(':', 2);
    string what = parts[0], value = parts.Length > 1 ? parts[1] : "";
    switch (what)
    {
        case "step":
            driver.Step(float.Parse(value == "" ? "1" : value, CultureInfo.InvariantCulture));
            break;
        default:
            Console.WriteLine($"unknown step '{arg}'");
            return 2;
    }
    Report(arg);
}
return 0;
