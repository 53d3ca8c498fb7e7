/*
 * Shows the game running on a networked console as chat-app rich presence, from a tray-icon
 * process. A background loop connects to the console, reads the current title ID every five
 * seconds, turns it into a hex string, and looks up its name and Bing image id over HTTP. The loop
 * then publishes those, with the console's name, through a shared presence client. Main first asks
 * once whether to register at startup, then starts the tray thread and the loop thread. The two
 * threads share the presence client, and the tray's Exit handler disposes it.
 */
using DiscordRPC;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using XDevkit;
using JRPC_Client;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace XRPC360
{
    class Program
    {
        /// <summary>
        /// Console handle, which ConnectXenon fills in and every later console call reads.
        /// </summary>
        private IXboxConsole xenon;
        /// <summary>
        /// Presence client, recreated by SetupRPC. SetupRPC must run before ConnectXenon or
        /// SetPresence use it.
        /// </summary>
        private DiscordRpcClient client;
        /// <summary>
        /// Set only after a successful connect and cleared when a title-ID read throws, which makes
        /// the next GetTitleID reconnect.
        /// </summary>
        private bool xenonConnected = false;

        /// <summary>
        /// Holds what one lookup produced. The "None" defaults and a null Images remain when the
        /// HTTP lookup returns nothing.
        /// </summary>
        private class GameData
        {
            public string Name = "None";
            public string TitleID = "None";
            public string BingUUID = "None";
            public Assets Images;
        }

        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        public static extern int MessageBox(IntPtr h, string m, string c, int type);

        // Helpers
        private void ConnectXenon()
        {
            // Blocks until the console answers, retrying every five seconds. The presence client
            // is initialized only once connected and deinitialized and replaced after a failed attempt.
            while (!xenonConnected)
            {
                // The field is passed both by value and by ref, so a console object the call
                // assigns replaces the field.
                if (JRPC.Connect(xenon, ref xenon, "default"))
                {
                    if (!client.IsInitialized)
                        client.Initialize();
                    xenonConnected = true;

                    return; // Stop the loop if successful
                }
                else
                {
                    Console.WriteLine("ConnectXenon: Failed to connect to console.");
                    if (client.IsInitialized)
                    {
                        client.Deinitialize();
                        SetupRPC(); // A deinitialized client does not initialize again
                    }
                }
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Returns 0 when the read throws. AppLoop treats 0 as having no title to show and waits
        /// for the next cycle.
        /// </summary>
        private UInt32 GetTitleID()
        {
            if (!xenonConnected)
                ConnectXenon();

            try
            {
                return JRPC.XamGetCurrentTitleId(xenon);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Probably disconnected?: {ex.Message}");
                xenonConnected = false;
                return 0;
            }
        }

        private void SetupRPC()
        {
            client = new DiscordRpcClient("YOUR_DISCORD_APPLICATION_ID");
        }

        /// <summary>
        /// The State text reads the console's Name on every call, so it always reflects the current
        /// console name.
        /// </summary>
        private void SetPresence(GameData gd)
        {
            client.SetPresence(new RichPresence()
            {
                Details = gd.Name,
                State = $"on a {xenon.Name} Xbox 360",
                Assets = gd.Images
            });
        }

        /// <summary>
        /// Returns null on a network error or a non-success status, since EnsureSuccessStatusCode
        /// throws HttpRequestException for those, and on a timeout, which throws TaskCanceledException.
        /// </summary>
        private async Task<string> SendDboxRequest(string APIEndpoint)
        {
            // The endpoint is appended directly to this base, so a DBOX_API override must end with
            // a slash.
            string endpoint = Environment.GetEnvironmentVariable("DBOX_API") ?? "https://dbox.tools/api/";

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Accept", "application/json");

                try
                {
                    HttpResponseMessage response = await client.GetAsync(endpoint + APIEndpoint);
                    response.EnsureSuccessStatusCode();

                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    Console.WriteLine($"SendDboxRequest: Request error: {ex.Message}");
                    // Return null
                }
            }

            return null; // If no request was succesful
        }

        /// <summary>
        /// The set uses the default case-sensitive comparer, so the name must match exactly,
        /// including capitals.
        /// </summary>
        private bool IsValidXenon()
        {

            HashSet<string> nameSet = new HashSet<string>
            {
                "Xenon",
                "Zephyr",
                "Falcon",
                "Jasper",
                "Tonasket",
                "Trinity",
                "Corona",
                "Stingray",
                "Waitsburg",
                "Winchester"
            };

            return nameSet.Contains(xenon.Name);
        }

        private GameData GetGameData(string TitleID)
        {
            GameData gd = new GameData();
            string smallImageKey = "";
            string smallImageText = "";

            // Send dbox request
            string httpResponse = Task.Run(() => SendDboxRequest("title_ids/" + TitleID)).Result;
            // On a failed lookup the presence keeps Name "None" and no images.
            if (httpResponse == null)
            {
                gd.TitleID = TitleID;
                return gd;
            }
            dynamic jsonObj = JsonConvert.DeserializeObject(httpResponse);

            gd.TitleID = TitleID;
            gd.Name = jsonObj.name;
            gd.BingUUID = jsonObj.bing_id;

            // For names outside the set, the small image key and text stay empty, so no console
            // image is shown.
            if (IsValidXenon())
            {
                smallImageKey = xenon.Name.ToLower(); // Sanitize it for future-proofing - in case someone names it a capital
                smallImageText = xenon.Name;
                if (xenon.Name == "Winchester")
                {
                    smallImageText = "How did we get here...";
                }
            }

            // The large image is a URL built from the Bing id, not an uploaded asset key.
            gd.Images = new Assets()
            {
                LargeImageKey = $"http://download.xbox.com/content/images/{gd.BingUUID}/1033/tile.png",
                LargeImageText = jsonObj.name,
                SmallImageKey = smallImageKey,
                SmallImageText = smallImageText
            };

            return gd;
        }

        // Tray Stuffz
        private bool CheckXRPCFolder()
        {
            // The presence of a value means the user already answered the startup prompt. Either
            // answer stores a non-null value.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false);
            var xrpc360Value = rk.GetValue("XRPC360");
            rk.Close();
            if (xrpc360Value != null)
            {
                return true;
            }

            return false;
        }
        private void SetAsStartup()
        {
            // Create/add to run at startup
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            // Stores the path of the running executable, so moving it later leaves the entry
            // pointing at the old path.
            rk.SetValue("XRPC360", Assembly.GetEntryAssembly().Location);
            rk.Close();
        }

        private void SaveNoStartup()
        {
            // Add an emptry registry hive for "XRPC360" to save "Do not show again"
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            // An empty string is still a non-null value, so CheckXRPCFolder returns true and the
            // prompt is not shown again.
            rk.SetValue("XRPC360", "");
            rk.Close();
        }

        private void SetupTray()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            var notifyIcon = new NotifyIcon();
            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Visible = true;
            notifyIcon.Text = "XRPC360";

            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Exit", null, OnExit);


            // Runs a message loop on this thread with no form, which the tray icon needs for its
            // menu clicks to be handled. It returns only when the process exits.
            Application.Run();
        }

        private void OnExit(object sender, EventArgs e)
        {
            // Runs on the tray thread while AppLoop may still be using the client.
            // Environment.Exit then ends both background threads.
            client.Dispose();
            Environment.Exit(0);
        }

        // Run!
        public void AppLoop()
        {
            // ToString("X") gives uppercase hex without padding, for example 0x00ABCDEF becomes
            // "ABCDEF". That string is also the lookup key.
            UInt32 titleId = 0;
            GameData gd;

            Console.WriteLine("AppLoop started");
            // The client must exist before GetTitleID, since ConnectXenon initializes it on the
            // first connect.
            SetupRPC();

            // Main loop
            while (true)
            {
                titleId = GetTitleID();
                if (titleId != 0) {
                    Console.WriteLine("Valid TID: " + titleId.ToString("X"));
                    // Each cycle repeats the HTTP lookup and presence update even when the title
                    // has not changed.
                    gd = GetGameData(titleId.ToString("X"));
                    SetPresence(gd);
                }
                else
                {
                    Console.WriteLine("Invalid TitleID. Retrying in 5 seconds...");
                }

                Thread.Sleep(5000); // Delay between connect attempts
            }
        }

        static void Main(string[] args)
        {
            // "Header"
            Console.WriteLine("Debug build");

            // Start app
            Program program = new Program();

            // The prompt appears only when there is no Run value yet, so normally only on the
            // first launch.
            if (!program.CheckXRPCFolder())
            {
                // The type combines the Win32 Yes/No buttons (4) with the information icon (64).
                int returnValue = MessageBox(IntPtr.Zero, "Would you like for this utility to run automagically on PC startup?\n\nIf yes,\nApp registry hive will get created at: HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run\nand it will use the current path for the autostart value.\n\nIf no, only an empty hive will be created under HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run to save the setting.", "XRPC360 message", 4 | 64);

                // Win32 returns 6 for Yes and 7 for No. Any other result stores nothing, so the
                // prompt is shown again next launch.
                switch (returnValue)
                {
                    case 6:
                        program.SetAsStartup();
                        break;
                    case 7:
                        program.SaveNoStartup();
                        break;
                }
            }

            // Run the tray icon
            Thread trayThread = new Thread(() => program.SetupTray())
            {
                IsBackground = true
            };
            // WinForms controls need a single-threaded apartment, so STA is set before Start.
            trayThread.SetApartmentState(ApartmentState.STA);
            trayThread.Start();

            // Start the MAIN logic
            Thread appThread = new Thread(program.AppLoop)
            {
                IsBackground = true
            };
            appThread.Start();

            // AppLoop never returns, so Main waits here for the process's whole life. Both threads
            // are background threads and would otherwise end when Main returned.
            appThread.Join(); // Keep the background thread from getting cleaned up.
        }
    }
}
