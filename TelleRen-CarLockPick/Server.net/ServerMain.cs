/*
 * Starts the resource on the server. When the resource starts, it checks that it runs under its
 * expected folder name and awaits the licence check in licensing. Only once that check has set
 * isValid does a player's spawn event get answered by sending that client the start event. HTTP
 * responses from the runtime go straight to the licensing object, whose check polls for its reply.
 */
using System;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using CitizenFX.Core;
using CitizenFX.Core.Native;
using static CitizenFX.Core.Native.API;
using static CitizenFX.Core.BaseScript;
using Newtonsoft.Json;
using Config.Reader;
using TelleRen;

namespace ZaldaLor.Server
{
    public class ServerMain : BaseScript
    {
        #region Variables
        public bool isValidated = false;
        public Dictionary<int, Dictionary<string, object>> responseDictionary = new Dictionary<int, Dictionary<string, object>>();
        iniconfig config = new iniconfig("TelleRen-CarLockPick", "settings.ini");

        licensing l = new licensing();
        bool isValid = false;
        #endregion



        public ServerMain()
        {
            EventHandlers["onResourceStart"] += new Action(OnCLPResourceStart);
            EventHandlers["CLPPlayerSpawned"] += new Action<Player>(OnCLPPlayerSpawned);
            // This handler must be registered for ValidateLicense to see its reply; without it
            // every check waits out its full timeout.
            EventHandlers["__cfx_internal:httpResponse"] += new Action<int, int, string, dynamic>(l.Response);
        }


        #region Create starting events for players/Resource
        private void OnCLPPlayerSpawned([FromSource] Player source)
        {
            // A spawn that arrives before the asynchronous check completes, or after it fails,
            // gets no start event.
            if (isValid)
            {
                source.TriggerEvent("StartCLP");
            }
        }

        private async void OnCLPResourceStart()
        {
            if (GetCurrentResourceName() != "TelleRen-CarLockPick")
            {
                Debug.WriteLine("^3 TelleRen-CarLockPick ^0license validation ^1failed: Folder was renamed, please see documentation at ^0RenleNia.com");
                CancelEvent();
                return;
            }
            isValid = await l.Validate(1832);
            if (!isValid)
            {
                CancelEvent();
            }
        }
        #endregion
    }
}
