// Stand-in for the host programs that run this resource: FXServer, and the FiveM client with GTA V.
// It loads one resource from a folder and creates the BaseScripts of the assemblies that its fxmanifest.lua names
// (from the folder, else from beside the program), routes events between the client scripts and the server scripts,
// answers HTTP requests with the licence server stand-in (LicenceServer.cs), and runs game frames on one thread:
// each frame advances the game clock, completes the Delay tasks that are due and runs the Tick handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public static class Host
    {
        /// <summary>
        /// Every frame here lasts exactly 10 ms; the game's frame time varies with the frame rate.
        /// </summary>
        const int FrameTime = 10;
        public static string Folder, ResourceName;
        public static int Time;
        public static Dictionary<int, EntityState> World;
        public static List<(string Text, (int R, int G, int B, int A) Colour)> Drawn;
        public static List<string> Sent, Requests;
        public static HashSet<int> Pressed = new HashSet<int>(), Released = new HashSet<int>();
        internal static readonly Player Player = new Player();
        internal static List<BaseScript> ClientScripts, ServerScripts;
        internal static HashSet<string> AnimDicts;
        public static bool EventCanceled;
        static List<(int Due, TaskCompletionSource<bool> Done)> delays;
        static List<object[]> responses;
        static readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();
        static readonly GameThread gameThread = new GameThread();

        public static void Load(string folder)
        {
            Folder = Path.GetFullPath(folder.TrimEnd('/', '\\'));
            ResourceName = Path.GetFileName(Folder);
            Time = 0;
            World = new Dictionary<int, EntityState> { [1] = new EntityState() };
            Drawn = new List<(string, (int, int, int, int))>();
            Sent = new List<string>();
            Requests = new List<string>();
            AnimDicts = new HashSet<string>();
            delays = new List<(int, TaskCompletionSource<bool>)>();
            responses = new List<object[]>();
            var context = new AssemblyLoadContext(ResourceName);
            OnGameThread(() =>
            {
                ClientScripts = Create("client_script");
                ServerScripts = Create("server_script");
            });

            List<BaseScript> Create(string scriptKey) => Manifest(scriptKey)
                .Select(dll => File.Exists(Path.Combine(Folder, dll)) ? Path.Combine(Folder, dll) : Path.Combine(AppContext.BaseDirectory, dll))
                .SelectMany(path => context.LoadFromAssemblyPath(path).GetTypes())
                .Where(type => type.IsSubclassOf(typeof(BaseScript)) && !type.IsAbstract)
                .Select(type => (BaseScript)Activator.CreateInstance(type)).ToList();
        }

        // The values of a key of the resource's fxmanifest.lua, such as: version '1.0'
        internal static IEnumerable<string> Manifest(string key)
        {
            string path = Path.Combine(Folder, "fxmanifest.lua");
            return File.Exists(path) ? Regex.Matches(File.ReadAllText(path), $@"^\s*{key}\s+['""]([^'""]*)['""]", RegexOptions.Multiline).Select(m => m.Groups[1].Value) : new string[0];
        }

        public static bool Busy => delays.Count > 0 || responses.Count > 0;

        public static void Client(string eventName, params object[] args) => OnGameThread(() => Trigger(ClientScripts, eventName, null, args));

        public static void Server(string eventName, params object[] args) => OnGameThread(() => Trigger(ServerScripts, eventName, null, args));

        public static void Frame()
        {
            OnGameThread(() =>
            {
                Time += FrameTime;
                Drawn.Clear();
                List<object[]> answered = responses;
                responses = new List<object[]>();
                answered.ForEach(response => Trigger(ServerScripts, "__cfx_internal:httpResponse", null, response));
                foreach (var delay in delays.Where(d => d.Due <= Time).ToList())
                {
                    delays.Remove(delay);
                    delay.Done.SetResult(true);
                }
                ClientScripts.Concat(ServerScripts).ToList().ForEach(script => script.RunTicks());
            });
            Pressed.Clear();
            Released.Clear();
        }

        public static void Run(int msecs)
        {
            for (int end = Time + msecs; Time < end;)
            {
                Frame();
            }
        }

        // Hands each handler as many of the arguments as it takes, the sending player in its [FromSource] parameter.
        internal static void Trigger(List<BaseScript> scripts, string eventName, Player source, object[] args)
        {
            Sent.Add(eventName);
            EventCanceled = false;
            foreach (Delegate handler in scripts.SelectMany(script => script.EventHandlers[eventName].Handlers).ToList())
            {
                int next = 0;
                handler.DynamicInvoke(handler.Method.GetParameters().Select(p => p.IsDefined(typeof(FromSourceAttribute)) ? source : args.ElementAtOrDefault(next++)).ToArray());
            }
        }

        internal static Task Delay(int msecs)
        {
            var done = new TaskCompletionSource<bool>();
            delays.Add((Time + msecs, done));
            return done.Task;
        }

        // Answered on a later frame, as __cfx_internal:httpResponse (token, status, body, headers).
        internal static int Request(string method, string url)
        {
            Requests.Add(method + " " + url);
            // Always status 200 and no headers here, whatever the request; FXServer passes on the
            // real response.
            responses.Add(new object[] { Requests.Count, 200, LicenceServer.Answer(url), new Dictionary<string, string>() });
            return Requests.Count;
        }

        static void OnGameThread(Action action)
        {
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(gameThread);
            try
            {
                action();
                while (posted.TryDequeue(out var work))
                {
                    work.Item1(work.Item2);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        // Continues the scripts' awaits on the game thread, within the frame.
        class GameThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        }
    }
}
