// The example host: loads the plugin, turns each argument into one call of the host driver and prints what changed after it.
using System;
using System.Globalization;
using System.Linq;
using Host;
using RoR2;
using UnityEngine;
using Console = System.Console;

// The driver is built from the plugin type; Report reads its Log, Buffs, Meshes and player after
// every step.
var driver = Driver.Load(typeof(NarutoSageMod.NarutoSagePlugin));
// seen counts the log entries already printed. buffs, hud and meshes hold the text printed last
// time, so each of those lines is printed only when it changes.
int seen = 0;
string buffs = "", hud = "", meshes = "";
void Report(string step)
{
    Console.WriteLine($"== {step}");
    // Only entries added since the last Report are printed, and seen moves up to the log's current
    // count.
    for (; seen < driver.Log.Count; seen++) Console.WriteLine("  " + driver.Log[seen]);
    string now = string.Join(", ", driver.Buffs().Select(b => $"{b.Key} x{b.Value}"));
    if (now != buffs) Console.WriteLine("  buffs: " + (now == "" ? "none" : now));
    buffs = now;
    string worn = string.Join(", ", driver.Meshes());
    if (worn != meshes) Console.WriteLine("  meshes: " + (worn == "" ? "none" : worn));
    meshes = worn;
    // The search covers every RectTransform in the scene and only active ones, so an inactive or
    // missing strip yields an empty place and prints "hud: " with nothing after it.
    var strip = UnityEngine.Object.FindObjectsOfType<RectTransform>().FirstOrDefault(t => t.name == "SageEnergyHud");
    string place = strip ? $"the energy strip in {strip.parent.name} at {strip.localPosition}" : "";
    if (place != hud) Console.WriteLine("  hud: " + place);
    hud = place;
    // Unlike the other lines, the player line is printed after every step whenever a player
    // exists.
    if (driver.player) Console.WriteLine($"  player: health {driver.player.healthComponent.health:0}/{driver.player.healthComponent.fullHealth:0} at {driver.player.transform.position}");
}
// Parsing uses the invariant culture, so "1.5" reads the same on any machine. A bad number throws
// ArgumentException, which the loop turns into exit code 2.
float F(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new ArgumentException($"'{s}' is not a number");
int I(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : throw new ArgumentException($"'{s}' is not a whole number");
Vector3 V(string s)
{
    var p = s.Split(',').Select(F).ToArray();
    // Two numbers give a point on the ground with y = 0, so "3,4" becomes (3, 0, 4). Three numbers
    // give a full vector, and any other count throws.
    return p.Length == 2 ? new Vector3(p[0], 0, p[1]) : p.Length == 3 ? new Vector3(p[0], p[1], p[2]) : throw new ArgumentException($"'{s}' is not a place X,Z");
}
// Names match case-insensitively. IsDefined rejects numbers such as "999", which parse but name no
// member.
T E<T>(string s) where T : struct, Enum => Enum.TryParse(s, true, out T v) && Enum.IsDefined(typeof(T), v) ? v : throw new ArgumentException($"no {typeof(T).Name} '{s}'");
// Places are offsets from the player's feet, or from the origin when there is no player.
Vector3 Ahead(string s) => (driver.player ? driver.player.footPosition : Vector3.zero) + V(s);
Report("load");
foreach (var arg in args)
{
    // For "monster:5,0:BeetleBody", what is "monster", parts[1] is "5,0" and parts[2] is
    // "BeetleBody".
    var parts = arg.Split(':');
    string what = parts[0], value = parts.Length > 1 ? parts[1] : "";
    // Need returns part i, or throws when that part is absent or empty.
    string Need(int i, string name) => parts.Length > i && parts[i] != "" ? parts[i] : throw new ArgumentException("missing " + name);
    try
    {
        switch (what)
        {
            case "run": driver.StartRun(value == "" ? DifficultyIndex.Normal : E<DifficultyIndex>(value)); break;
            case "spawn": driver.SpawnPlayer(value == "" ? "NarutoSageBody" : value); break;
            case "monster": driver.SpawnMonster(Ahead(Need(1, "place X,Z")), parts.Length > 2 ? parts[2] : "LemurianBody"); break;
            case "partner": driver.SpawnPartner(Need(1, "body"), Ahead(Need(2, "place X,Z"))); break;
            case "rival": driver.SpawnRival(Need(1, "rival"), Ahead(Need(2, "place X,Z"))); break;
            case "wall":
                var size = V(Need(2, "size WIDTH,HEIGHT")); // read as x = WIDTH, z = HEIGHT
                driver.Wall(Ahead(Need(1, "place X,Z")), size.x, size.z);
                break;
            case "lobby": driver.ShowLobby(value == "" ? "NarutoSageBody" : value); break;
            case "lang": driver.SetLanguage(Need(1, "language")); break;
            case "step": driver.Step(F(value == "" ? "1" : value)); break;
            case "press": driver.SetButton(Need(1, "button"), true); break;
            case "release": driver.SetButton(Need(1, "button"), false); break;
            case "move": driver.Move(V(Need(1, "direction X,Z"))); break;
            case "aim": driver.Aim(V(Need(1, "direction X,Y,Z"))); break;
            // "key:Space" presses the key and "key:Space:up" releases it. Any third part other
            // than "up" also presses.
            case "key": driver.Key(E<KeyCode>(Need(1, "key")), parts.Length < 3 || parts[2] != "up"); break;
            case "pad": driver.Pad(Need(1, "direction"), parts.Length < 3 || parts[2] != "up"); break;
            case "choose": driver.Choose(Need(1, "slot"), I(Need(2, "variant")), parts.Length > 3 ? parts[3] : "NarutoSageBody"); break;
            case "skin": driver.ChooseSkin(parts.Length > 2 ? parts[2] : "NarutoSageBody", I(Need(1, "skin"))); break;
            case "unlock": driver.Unlock(Need(1, "unlockable")); break;
            case "give": driver.Give(Need(1, "item"), parts.Length > 2 ? I(parts[2]) : 1); break;
            // Substring(4) drops "cmd:" and keeps all the rest, so the command text may itself
            // contain colons.
            case "cmd": driver.Command(arg.Substring(4)); break;
            case "end": driver.EndRun(Need(1, "ending")); break;
            case "combo": driver.Combo(Need(1, "combo")); break;
            default:
                Console.WriteLine($"unknown step '{arg}'");
                // An unknown step stops the run at once: the remaining arguments are skipped and
                // no Report is printed.
                return 2;
        }
    }
    catch (ArgumentException e)
    {
        Console.WriteLine($"{arg}: {e.Message}");
        return 2;
    }
    // The report for each step is headed with its raw argument.
    Report(arg);
}
return 0;
