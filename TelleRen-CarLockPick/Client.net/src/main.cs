/*
 * Lets the player pick the lock of a locked vehicle they are standing beside. Spawning sends a
 * server event, and a StartCLP event attaches LockWatcher to the per-frame Tick. On each tick
 * LockWatcher raycasts ahead of the player and checks that they are within 1.5 units of a front
 * door handle. It then shows a prompt and, when the key is released, runs an awaited walk, turn
 * and animation sequence that ends in an unlock or a bail. The pickingLock flag, the loaded
 * settings and the fields shared by displayText and displayTextTick carry state between ticks.
 */
using System;
using System.Threading.Tasks;
using CitizenFX.Core;
using Config.Reader;
using static CitizenFX.Core.Native.API;

namespace ZaldaLor.Client
{
    public class ClientMain : BaseScript
    {
        /// <summary>
        /// Tick keeps firing while LockWatcher is suspended at its awaits, and this flag is what
        /// stops those later frames from starting a second pick.
        /// </summary>
        bool pickingLock = false;
        iniconfig config = new iniconfig("TelleRen-CarLockPick", "settings.ini");
        Random random = new Random();
        /// <summary>
        /// These three fields are written by displayText and read every frame by displayTextTick
        /// while it is registered.
        /// </summary>
        string displayTextText = "";
        TextColor textColor = new TextColor();
        bool displaying = false;

        public ClientMain()
        {
            EventHandlers["playerSpawned"] += new Action(LockPickPlayerSpawn);
            EventHandlers["StartCLP"] += new Action(LockPickStartUp);
        }
        private void LockPickPlayerSpawn()
        {
            TriggerServerEvent("CLPPlayerSpawned");
        }
        private void LockPickStartUp()
        {
            // Removing the handler before adding it keeps a single LockWatcher registration if
            // StartCLP arrives more than once.
            Tick -= LockWatcher;
            Tick += LockWatcher;
        }
        private async Task LockWatcher()
        {
            int vehicle = GetNearestVehicle();
            if (vehicle == 0)
            {
                return;
            }

            Vector3 plyPos = Game.PlayerPed.Position;
            Vehicle v = new Vehicle(vehicle);

            bool isGo = false;
            Vector3 coords = new Vector3();
            // The driver-side front handle is checked first, and the passenger-side handle only if
            // the driver-side one is missing or farther than 1.5 units. Afterwards coords holds
            // the handle used for the prompt and as the walk target.
            int door = GetEntityBoneIndexByName(vehicle, "handle_dside_f");
            if (door != -1)
            {
                coords = GetWorldPositionOfEntityBone(vehicle, door);
                if (GetDistanceBetweenCoords(plyPos.X, plyPos.Y, plyPos.Z, coords.X, coords.Y, coords.Z, false) <= 1.500f)
                {
                    isGo = true;
                }
            }
            door = GetEntityBoneIndexByName(vehicle, "handle_pside_f");
            if (door != -1 && !isGo)
            {
                coords = GetWorldPositionOfEntityBone(vehicle, door);
                if (GetDistanceBetweenCoords(plyPos.X, plyPos.Y, plyPos.Z, coords.X, coords.Y, coords.Z, false) <= 1.500f)
                {
                    isGo = true;
                }
            }

            if (!pickingLock & isGo)
            {
                // Emergency vehicles qualify unless the ExemptEmergencyVehicles setting parses as
                // true; vehicles of any other class always qualify.
                if ((v.ClassType == VehicleClass.Emergency && config.GetBoolValue("settings", "ExemptEmergencyVehicles", false) == false) || (v.ClassType != VehicleClass.Emergency))
                {
                    if ((v.LockStatus == VehicleLockStatus.LockedForPlayer || v.LockStatus != VehicleLockStatus.Unlocked) || GetVehicleDoorsLockedForPlayer(v.Handle, Game.PlayerPed.Handle))
                    {
                        Draw3DText(coords, "[~g~E~w~] Pick Lock", 0.5f);
                        // This returns true only on the frame the control is released, so holding
                        // it down starts just one attempt.
                        if (IsControlJustReleased(0, 38))
                        {
                            pickingLock = true; // Stop abusive exploit

                            await LoadAnim("mp_common_heist");

                            SetCurrentPedWeapon(Game.PlayerPed.Handle, (uint)GetHashKey("weapon_unarmed"), true);
                            // The walk task times out after 1400 ms and the 1500 ms wait outlasts
                            // it, so the ped is at the door before turning.
                            TaskGoStraightToCoord(Game.PlayerPed.Handle, coords.X, coords.Y, coords.Z, 1.0f, 1400, Game.PlayerPed.Heading, 1.0f);
                            await Delay(1500);

                            TaskTurnPedToFaceEntity(Game.PlayerPed.Handle, vehicle, 1500);
                            await Delay(1500);

                            // Freezing holds the ped at the door during the looping animation;
                            // both outcomes below unfreeze it.
                            Game.PlayerPed.IsPositionFrozen = true;
                            Game.Player.Character.Task.PlayAnimation("mp_common_heist", "pick_door", 3.0f, 1.0f, -1, AnimationFlags.Loop, 1.0f);

                            // Next excludes its upper bound, so the pick takes between 7000 and
                            // 17999 ms.
                            int wait = random.Next(7000, 18000);
                            int timer = GetGameTimer();
                            bool bailed = false;
                            while (GetGameTimer() - timer < (wait))
                            {
                                await Delay(10);
                                if (IsControlJustPressed(0, 73))
                                {
                                    bailed = true;
                                    break;
                                }
                            }

                            if (bailed)
                            {
                                Game.PlayerPed.Task.ClearAll();
                                Game.PlayerPed.IsPositionFrozen = false;
                                displayText("You bailed on the pick.", 255, 0, 0, 255, 2000);
                            }
                            else
                            {
                                Game.PlayerPed.Task.ClearAll();
                                Game.PlayerPed.IsPositionFrozen = false;
                                SetVehicleDoorsLockedForAllPlayers(vehicle, false);
                                v.LockStatus = VehicleLockStatus.Unlocked;
                                v.NeedsToBeHotwired = true;

                                // The result runs from 0 to 99, and values from 34 to 99 trip the
                                // alarm, so 66 of every 100 possible values sound it.
                                int chance = random.Next(0, 100);
                                if (chance > 33)
                                {
                                    SetVehicleAlarm(vehicle, true);
                                    StartVehicleAlarm(vehicle);
                                }
                                displayText("Unlocked", 0, 255, 0, 255, 2000);
                            }
                            // This is reached after either outcome, so the prompt can appear again
                            // on the next tick.
                            pickingLock = false; // Allow again
                        }
                    }
                }
            }
        }

        public class TextColor
        {
            public int r { get; set; }
            public int g { get; set; }
            public int b { get; set; }
            public int a { get; set; }
        }

        /// <summary>
        /// Projects the world point to screen coordinates and draws the centred text only when the
        /// point is on screen; the text scale is fixed at 0.3.
        /// </summary>
        private void Draw3DText(Vector3 position, string text, float scale, int r = 255, int g = 255, int b = 255, int a = 255)
        {
            float screenX = 0.0f;
            float screenY = 0.0f;

            bool onScreen = World3dToScreen2d(position.X, position.Y, position.Z, ref screenX, ref screenY);

            if (onScreen)
            {
                SetTextScale(0.3f, 0.3f);
                SetTextFont(0);
                SetTextProportional(true);
                SetTextColour(r, g, b, a);
                SetTextDropshadow(0, 0, 0, 0, 255);
                SetTextEdge(2, 0, 0, 0, 150);
                SetTextDropShadow();
                SetTextOutline();
                SetTextEntry("STRING");
                SetTextCentre(true);
                AddTextComponentString(text);
                DrawText(screenX, screenY);
            }
        }

        /// <summary>
        /// Casts a ray from the player to a point 4 units ahead of them, excluding the player ped,
        /// and returns the entity the ray reports; 0 means no entity was hit.
        /// </summary>
        private int GetNearestVehicle()
        {
            Vector3 coordsA = Game.PlayerPed.Position;
            Vector3 coordsB = GetOffsetFromEntityInWorldCoords(Game.PlayerPed.Handle, 0.0f, 4.0f, 0.0f);

            int RayHandle = CastRayPointToPoint(coordsA.X, coordsA.Y, coordsA.Z, coordsB.X, coordsB.Y, coordsB.Z, 10, Game.PlayerPed.Handle, 0);
            bool hit = false;
            Vector3 endCoords = new Vector3();
            Vector3 surfaceNormal = new Vector3();
            int entityHit = -1;

            GetRaycastResult(RayHandle, ref hit, ref endCoords, ref surfaceNormal, ref entityHit);

            return entityHit;
        }

        /// <summary>
        /// A different text clears displaying, which ends any earlier call's wait loop, and then
        /// waits 100 ms before taking over. A null duration becomes 2000 ms and -1 becomes 9999999
        /// ms. The tick handler is attached only for this display time.
        /// </summary>
        private async Task displayText(string text, int r, int g, int b, int a, int? duration = 4000)
        {
            if (displayTextText != text)
            {
                displaying = false;
                await Delay(100);
            }
            int start = GetGameTimer();

            displaying = true;

            if (duration == null)
            {
                duration = 2000;
            }
            else if (duration == -1)
            {
                duration = 9999999;
            }

            displayTextText = text;

            textColor.r = r;
            textColor.g = g;
            textColor.b = b;
            textColor.a = a;
            Tick += displayTextTick;

            while ((GetGameTimer() - start) < duration && displaying == true)
            {
                await BaseScript.Delay(100);
            }
            displayTextText = "";
            displaying = false;
            Tick -= displayTextTick;
        }

        private async Task LoadAnim(string dictionary)
        {
            // Polls about every frame until the dictionary has loaded, and gives up after 10000 ms
            // so the caller is never stuck waiting.
            int time = GetGameTimer();
            RequestAnimDict(dictionary);
            do
            {
                if (GetGameTimer() - time > 10000)
                {
                    break;
                }
                await Delay(1);
            } while (!HasAnimDictLoaded(dictionary));
        }

        /// <summary>
        /// Draws the current text at screen position (0.5, 0.75) in the colour held in textColor,
        /// on every frame while displayText keeps it registered.
        /// </summary>
        private async Task displayTextTick()
        {
            SetTextFont(4);
            SetTextWrap(0.0f, 1.0f);
            SetTextScale(1.0f, 1.0f);
            SetTextJustification(0);
            SetTextColour(textColor.r, textColor.g, textColor.b, textColor.a);
            SetTextOutline();
            BeginTextCommandDisplayText("STRING");
            AddTextComponentSubstringPlayerName(displayTextText);
            EndTextCommandDisplayText(0.5f, 0.75f);
        }
    }
}
