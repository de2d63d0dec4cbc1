// Stand-in for FiveM's natives (CitizenFX.Core.Native): the ones this resource calls, each working on the stand-in
// Host (Host.cs) and its game world (Game.cs). Drawing only records the text and colour drawn this frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CitizenFX.Core.Native
{
    public enum Hash : ulong { LOAD_RESOURCE_FILE }

    public static class Function
    {
        /// <summary>
        /// Loads a resource file whatever hash is given in this stub, unlike FiveM, which calls the
        /// native that the hash names.
        /// </summary>
        public static T Call<T>(Hash hash, params object[] arguments) => (T)(object)API.LoadResourceFile((string)arguments[0], (string)arguments[1]);
    }

    public static class API
    {
        static readonly string[] doorHandles = { "handle_dside_f", "handle_pside_f" };
        static readonly Dictionary<int, (Vector3 From, Vector3 To)> rays = new Dictionary<int, (Vector3, Vector3)>();
        static int lastRay;
        static string text;
        static (int, int, int, int) colour;

        static EntityState Of(int entity) => Host.World[entity];

        public static string GetCurrentResourceName() => Host.ResourceName;

        public static string LoadResourceFile(string resourceName, string fileName)
        {
            string path = Path.Combine(Host.Folder, fileName);
            // Gives null for any other resource in this stub, whereas FiveM also reads files of
            // other started resources.
            return resourceName == Host.ResourceName && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static string GetResourceMetadata(string resourceName, string metadataKey, int index) => resourceName == Host.ResourceName ? Host.Manifest(metadataKey).ElementAtOrDefault(index) : null;

        public static int PerformHttpRequestInternal(string requestData, int requestDataLength)
        {
            JsonElement request = JsonDocument.Parse(requestData).RootElement;
            // Only the method and url are used here and no request goes out, unlike FiveM, which
            // sends the data and headers over the network.
            return Host.Request(request.GetProperty("method").GetString(), request.GetProperty("url").GetString());
        }

        public static void CancelEvent() => Host.EventCanceled = true;

        public static int GetGameTimer() => Host.Time;

        /// <summary>
        /// Gives .NET's string hash, which can differ between runs, unlike FiveM, which gives the
        /// fixed Jenkins one-at-a-time hash of the lowercased name.
        /// </summary>
        public static uint GetHashKey(string model) => (uint)StringComparer.OrdinalIgnoreCase.GetHashCode(model);

        public static bool IsControlJustPressed(int inputGroup, int control) => Host.Pressed.Contains(control);

        public static bool IsControlJustReleased(int inputGroup, int control) => Host.Released.Contains(control);

        public static void RequestAnimDict(string animDict) => Host.AnimDicts.Add(animDict);

        public static bool HasAnimDictLoaded(string animDict) => Host.AnimDicts.Contains(animDict);

        public static void SetCurrentPedWeapon(int ped, uint weaponHash, bool bForceInHand) => Of(ped).Weapon = weaponHash;

        public static void TaskGoStraightToCoord(int ped, float x, float y, float z, float speed, int timeout, float targetHeading, float distanceToSlide)
        {
            // Moves the ped there at once in this stub, whereas the game walks it there over time.
            Of(ped).Position = new Vector3(x, y, z);
            Of(ped).Heading = targetHeading;
        }

        public static void TaskTurnPedToFaceEntity(int ped, int entity, int duration)
        {
            Vector3 from = Of(ped).Position, to = Of(entity).Position;
            Of(ped).Heading = (float)(Math.Atan2(from.X - to.X, to.Y - from.Y) * 180 / Math.PI + 360) % 360;
        }

        // Headings are degrees anticlockwise from north (+Y): X is the entity's right, Y its front.
        public static Vector3 GetOffsetFromEntityInWorldCoords(int entity, float offsetX, float offsetY, float offsetZ)
        {
            EntityState e = Of(entity);
            double h = e.Heading * Math.PI / 180;
            return new Vector3((float)(e.Position.X + offsetX * Math.Cos(h) - offsetY * Math.Sin(h)), (float)(e.Position.Y + offsetX * Math.Sin(h) + offsetY * Math.Cos(h)), e.Position.Z + offsetZ);
        }

        public static int GetEntityBoneIndexByName(int entity, string boneName) => Of(entity).IsVehicle ? Array.IndexOf(doorHandles, boneName) : -1;

        // The front door handles stand 1 m to the left and right of a vehicle's middle, 0.5 m forward.
        public static Vector3 GetWorldPositionOfEntityBone(int entity, int boneIndex) => GetOffsetFromEntityInWorldCoords(entity, boneIndex == 0 ? -1f : 1f, 0.5f, 0f);

        public static float GetDistanceBetweenCoords(float x1, float y1, float z1, float x2, float y2, float z2, bool useZ) => (float)Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2) + (useZ ? (z1 - z2) * (z1 - z2) : 0));

        public static int CastRayPointToPoint(float x1, float y1, float z1, float x2, float y2, float z2, int flags, int entity, int p8)
        {
            rays[++lastRay] = (new Vector3(x1, y1, z1), new Vector3(x2, y2, z2));
            return lastRay;
        }

        // The ray hits the first vehicle along it; a vehicle fills 1.8 m by 4.8 m around its position, seen from above.
        public static int GetRaycastResult(int rayHandle, ref bool hit, ref Vector3 endCoords, ref Vector3 surfaceNormal, ref int entityHit)
        {
            rays.Remove(rayHandle, out var ray);
            hit = false;
            endCoords = ray.To;
            entityHit = 0;
            for (int step = 0; step <= 100 && !hit; step++)
            {
                Vector3 p = new Vector3(ray.From.X + (ray.To.X - ray.From.X) * step / 100, ray.From.Y + (ray.To.Y - ray.From.Y) * step / 100, ray.From.Z + (ray.To.Z - ray.From.Z) * step / 100);
                foreach (var (handle, e) in Host.World.Where(w => w.Value.IsVehicle))
                {
                    double h = e.Heading * Math.PI / 180, dx = p.X - e.Position.X, dy = p.Y - e.Position.Y;
                    if (!hit && Math.Abs(dx * Math.Cos(h) + dy * Math.Sin(h)) <= 0.9 && Math.Abs(dy * Math.Cos(h) - dx * Math.Sin(h)) <= 2.4)
                    {
                        hit = true;
                        endCoords = p;
                        entityHit = handle;
                    }
                }
            }
            return 2;
        }

        public static bool GetVehicleDoorsLockedForPlayer(int vehicle, int player) => Of(vehicle).DoorsLocked;

        public static void SetVehicleDoorsLockedForAllPlayers(int vehicle, bool toggle) => Of(vehicle).DoorsLocked = toggle;

        public static void SetVehicleAlarm(int vehicle, bool state) => Of(vehicle).Alarm = state;

        public static void StartVehicleAlarm(int vehicle) => Of(vehicle).AlarmSounding = Of(vehicle).Alarm;

        public static bool World3dToScreen2d(float worldX, float worldY, float worldZ, ref float screenX, ref float screenY)
        {
            // Always on screen at the centre in this stub; the game gives false for points off
            // screen.
            screenX = screenY = 0.5f;
            return true;
        }

        public static void SetTextColour(int red, int green, int blue, int alpha) => colour = (red, green, blue, alpha);

        public static void AddTextComponentString(string text) => API.text = text;

        public static void AddTextComponentSubstringPlayerName(string text) => API.text = text;

        public static void DrawText(float x, float y) => Host.Drawn.Add((text, colour));

        public static void EndTextCommandDisplayText(float x, float y) => DrawText(x, y);

        public static void SetTextScale(float scale, float size) { }
        public static void SetTextFont(int fontType) { }
        public static void SetTextProportional(bool p0) { }
        public static void SetTextDropshadow(int distance, int r, int g, int b, int a) { }
        public static void SetTextEdge(int p0, int r, int g, int b, int a) { }
        public static void SetTextDropShadow() { }
        public static void SetTextOutline() { }
        public static void SetTextEntry(string text) { }
        public static void SetTextCentre(bool align) { }
        public static void SetTextWrap(float start, float end) { }
        public static void SetTextJustification(int justifyType) { }
        public static void BeginTextCommandDisplayText(string text) { }
    }
}
