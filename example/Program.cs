// Does the host's part, as FXServer and the game would: loads the resource folder, starts it on the server,
// spawns the player on the client and runs frames until the licence check has ended.
using CitizenFX.Core;

Host.Load(args.Length > 0 ? args[0] : "TelleRen-CarLockPick");
Host.Server("onResourceStart", Host.ResourceName);
Host.Client("playerSpawned");
// Runs until no Delay is pending and no HTTP response awaits delivery.
while (Host.Busy)
{
    Host.Frame();
}
