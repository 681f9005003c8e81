// The example host: loads the plugin, turns each argument into one call of the host driver and prints what changed after it.
using System;
using System.Globalization;
using System.Linq;
using Host;
using UnityEngine;

var driver = Driver.Load(typeof(NarutoSageMod.NarutoSagePlugin));
int seen = 0;
string buffs = "", hud = "";
void Report(string step)
{
    Console.WriteLine($"== {step}");
    for (; seen < driver.Log.Count; seen++) Console.WriteLine("  " + driver.Log[seen]);
    string now = string.Join(", ", driver.Buffs().Select(b => $"{b.Key} x{b.Value}"));
    if (now != buffs) Console.WriteLine("  buffs: " + (now == "" ? "none" : now));
    buffs = now;
    var strip = UnityEngine.Object.FindObjectsOfType<RectTransform>().FirstOrDefault(t => t.name == "SageEnergyHud");
    string place = strip ? $"the energy strip in {strip.parent.name} at {strip.localPosition}" : "";
    if (place != hud) Console.WriteLine("  hud: " + place);
    hud = place;
    if (driver.player) Console.WriteLine($"  player: health {driver.player.healthComponent.health:0}/{driver.player.healthComponent.fullHealth:0} at {driver.player.transform.position}");
}
float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
Vector3 V(string s) { var p = s.Split(',').Select(F).ToArray(); return p.Length == 2 ? new Vector3(p[0], 0, p[1]) : new Vector3(p[0], p[1], p[2]); }
Report("load");
foreach (var arg in args)
{
    var parts = arg.Split(':');
    string what = parts[0], value = parts.Length > 1 ? parts[1] : "";
    try
    {
        switch (what)
        {
            case "run": driver.StartRun(); break;
            case "spawn": driver.SpawnPlayer(value == "" ? "NarutoSageBody" : value); break;
            case "monster": driver.SpawnMonster((driver.player ? driver.player.footPosition : Vector3.zero) + V(value)); break;
            case "partner": driver.SpawnPartner(parts[1], (driver.player ? driver.player.footPosition : Vector3.zero) + V(parts[2])); break;
            case "rival": driver.SpawnRival(parts[1], (driver.player ? driver.player.footPosition : Vector3.zero) + V(parts[2])); break;
            case "lobby": driver.ShowLobby(value == "" ? "NarutoSageBody" : value); break;
            case "step": driver.Step(F(value == "" ? "1" : value)); break;
            case "press": driver.SetButton(value, true); break;
            case "release": driver.SetButton(value, false); break;
            case "move": driver.Move(V(value)); break;
            case "aim": driver.Aim(V(value)); break;
            case "key": driver.Key(Enum.Parse<KeyCode>(value), parts.Length < 3 || parts[2] != "up"); break;
            case "choose": driver.Choose(value, int.Parse(parts[2]), parts.Length > 3 ? parts[3] : "NarutoSageBody"); break;
            case "skin": driver.ChooseSkin(parts.Length > 2 ? parts[2] : "NarutoSageBody", int.Parse(value)); break;
            case "unlock": driver.Unlock(value); break;
            case "give": driver.Give(value, parts.Length > 2 ? int.Parse(parts[2]) : 1); break;
            case "cmd": driver.Command(arg.Substring(4)); break;
            case "end": driver.EndRun(value); break;
            case "combo": driver.Combo(value); break;
            default:
                Console.WriteLine($"unknown step '{arg}'");
                return 2;
        }
    }
    catch (ArgumentException e)
    {
        Console.WriteLine($"{arg}: {e.Message}");
        return 2;
    }
    Report(arg);
}
return 0;
