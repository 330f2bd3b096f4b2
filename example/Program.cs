// The start: the game loads the mod, builds a station from its prototype, runs it, shows its
// inspector, pauses it, and saves and loads it. First argument: the game's language (default en).
using System;
using BatteryStorageMod;
using BatteryStorageMod.Ui;
using EVVANOR.StorageMOD;
using Example;
using Mafi.Localization;
using Mafi.Unity.InputControl;
using Mafi.Unity.Ui;

// The language is set before anything else runs, so every later lookup of the game's language sees
// it.
LocalizationManager.CurrentLangInfo = new LangInfo(args.Length > 0 ? args[0] : "en");
var game = new Game();
Console.WriteLine($"Generator factory stored: {BatteryStoragePatch.GeneratorFactory != null}");

BatteryStorageProto proto = game.StationProto;
BatteryStorage station = game.BuildStation(proto);
Console.WriteLine($"Built '{proto.Strings.Name}' ({proto.Strings.DescShort}), layout {proto.Layout}, {proto.Costs.ConstructionParts} CP");
Console.WriteLine($"Capacity {station.MaxCharge}, maintenance {station.MaintenanceCosts}, provider charges {station.Maintenance.Costs}");

var inspector = new BatteryStorageInspector(new UiContext(), new ShortcutsManager());
// Opening the inspector clears every observer's last values, so the first SyncUpdate calls all of
// them.
inspector.Open(station);
// The station is stepped first and the observers are synced second, so the printed panel shows the
// values after the last step.
void Run(int steps)
{
    for (int i = 0; i < steps; i++)
    {
        station.SimUpdate();
    }
    Console.WriteLine($"\nAfter {steps} step(s) in {station.Mode}, paused {!station.IsEnabled}: charge {station.CurrentCharge}, charging {station.IsCharging}, discharging {station.IsDischarging}");
    inspector.SyncUpdate();
    Console.WriteLine(inspector.ToText());
}

Run(4);
// A button is found only by its exact text, so the label has to be translated into the current
// language. If no button has that text, the call throws.
inspector.ClickButton(ModTranslation.Get("Discharge Mode"));
Run(2);
// A pause shows in IsEnabled only if the station's CanBePaused is true.
station.SetPaused(true);
Run(1);
station.SetPaused(false);
Run(1);
inspector.ClickButton(ModTranslation.Get("Charge Mode"));
Run(25);

BatteryStorage loaded = game.SaveAndLoad(station, out byte[] save);
// If the loaded station has no maintenance provider, the null-conditional prints an empty value
// instead of throwing.
Console.WriteLine($"\nSaved {save.Length} bytes; loaded a new station: {loaded != station}, mode {loaded.Mode}, charge {loaded.CurrentCharge}, " +
    $"charging {loaded.IsCharging}, discharging {loaded.IsDischarging}, maintenance provider charges {loaded.Maintenance?.Costs}");

game.Mod.Dispose();
