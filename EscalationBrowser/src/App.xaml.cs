using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using Jalmetro.TachyonNET;
using Steamworks;
using Newtonsoft.Json.Linq;
using System.Drawing;

namespace EscalationBrowser
{
    public enum MatchStatus
    {
        NoMatch = 0,
        Match = 1,
        SoonToBeMatch = 2
    }


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        private bool stopThread = false;
        private ServerIdentityResponse_t tachyonEnvironment;
        private HttpClient httpClient;

        private TaskbarIcon tb;
        private Dictionary<string, Icon> icons;

        public bool SteamApiInitialized { get; set; }
        public string SteamName { get; set; }
        public ulong SteamId { get; set; }
        public Guid TachyonPersonaId { get; set; }
        private Steamworks.CallResult<EncryptedAppTicketResponse_t> ticketResponse;

        public List<MatchMakerItem> rankedGamesList = new List<MatchMakerItem>();
        public List<MatchMakerItem> customGamesList = new List<MatchMakerItem>();
        public ObservableCollection<MatchMakerItem> CombinedGamesList = new ObservableCollection<MatchMakerItem>();

        private Dictionary<string, string> personaIdToNameLookup = new Dictionary<string, string>();
        private List<Task<string>> personaIdLookupTasks = new List<Task<string>>();

        private SmartDispatcherTimer updateMatchMakerList;
        private MatchStatus currentStatus = MatchStatus.NoMatch;


        private Thread callbackThread;
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            tb = (TaskbarIcon)FindResource("MyNotifyIcon");
            icons = new Dictionary<string, Icon>();
            var iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/EscalationBrowser;component/Icons/ashes_logo_green.ico"));
            icons.Add("match", new Icon(iconStream.Stream));
            iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/EscalationBrowser;component/Icons/ashes_logo_white.ico"));
            icons.Add("nomatch", new Icon(iconStream.Stream));

            httpClient = new HttpClient();
            // Determine if the correct version of steam is running.. If not restart through steam
            SteamAPI.RestartAppIfNecessary(new AppId_t(577960));
            SteamApiInitialized = SteamAPI.Init();
            if (SteamApiInitialized == true)
            {
                SteamName = SteamFriends.GetPersonaName();
                SteamId = SteamUser.GetSteamID().m_SteamID;

                // A zero id means no user is signed in, so Tachyon is not started.
                if (SteamId != 0)
                {
                    Tachyon.Initialize(26410, "Jalmetro", "EscalationBrowser", new Version("1.0.0.0"), "");
                    callbackThread = new Thread(CallBackThread);
                    callbackThread.Start();

                    // pull some information about the tachyon environment. This is used for when
                    // you make raw api calls to tachyon servers out side of the normal tachyon sdk

                    tachyonEnvironment = await Tachyon.GetTachyonServerIdentity().RunAsTask<ServerIdentityResponse_t>();
                    Console.WriteLine(String.Format("Connected to Tachyon: {0}", tachyonEnvironment.identity));

                    // make the steam login call, and wait 
                    byte[] ticket = await GetSteamEncryptedAppTicketAsync();
                    ulong steamId = SteamUser.GetSteamID().m_SteamID;

                    var authResponse = await Tachyon.SteamAuthenticate(steamId, ticket, (uint)ticket.Length).RunAsTask<AuthenticateResponse_t>();
                    // Round-trips through a string to turn the SDK persona id into a Guid. Any
                    // text that is not a Guid throws.
                    this.TachyonPersonaId = Guid.Parse(authResponse.personaId.ToString());

                    Console.WriteLine(String.Format("Tachyon PersonaId: {0}", TachyonPersonaId));

                    // Create tachyon persistent connection 
                    await Tachyon.CreatePersistentConnection().RunAsTask<PersistentConnectionResponse_t>();

                    // Enable the chat now
                    MenuItem chatMenuItem = (MenuItem)tb.ContextMenu.Items[1];
                    chatMenuItem.IsEnabled = true;

                    await StartCheckMatchesTask();
                }
                else
                {
                    // Shut down if we couldn't get the user id
                    MessageBox.Show("SteamId not determined.");
                    Application.Current.Shutdown(2);
                }
            }
            else
            {
                // Steam doesn't appear to be running so shut down
                MessageBox.Show("SteamAPI failed to init.");
                Application.Current.Shutdown(1);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The flag stops the pump loop, and the Abort covers a thread caught in Sleep.
            stopThread = true;
            callbackThread?.Abort();
            updateMatchMakerList?.Stop();

            httpClient.Dispose();
            SteamAPI.Shutdown();
            
            // Runs after Steam is shut down. An exit before startup connected to Tachyon still
            // goes through this call. The pump thread is stopped and the dispatcher ends with
            // this handler, so once Tachyon was started the reply is pumped here until the call
            // has finished.
            var closeTask = Tachyon.ClosePersistentConnection().RunAsTask<PersistentConnectionResponse_t>();
            while (callbackThread != null && !closeTask.IsCompleted)
            {
                Tachyon.RunCallbacks();
                Thread.Sleep(100);
            }
            Tachyon.Shutdown();
            try
            {
                // The icon has to be disposed on its own dispatcher so it leaves the notification
                // area. Failures during shutdown are ignored.
                tb.Dispatcher.Invoke(() => { tb.Dispose();});
            }
            catch (Exception ) { }
        }

        private Task<byte[]> GetSteamEncryptedAppTicketAsync()
        {
            // Task has to be made before the API call because steam was faster to respond than it took to make the task.
            var tcs = new TaskCompletionSource<byte[]>();
            var ticketTask = tcs.Task;

            byte[] rgubTicket = new byte[] { 1, 2, 3, 4 };
            SteamAPICall_t call = SteamUser.RequestEncryptedAppTicket(rgubTicket, rgubTicket.Length);
            if (call != SteamAPICall_t.Invalid )
            {
                ticketResponse = new Steamworks.CallResult<EncryptedAppTicketResponse_t>();
                ticketResponse.Set(call, (EncryptedAppTicketResponse_t msg, bool ioFail) =>
                {
                    if (ioFail)
                    {
                        tcs.SetException( new System.InvalidOperationException());
                    }
                    else if ( msg.m_eResult == EResult.k_EResultOK )
                    {
                        // Assumes the ticket fits in 512 bytes. The buffer is then cut to the
                        // length Steam reports.
                        byte[] ticket = new byte[512];
                        uint pcbTicket;
                        SteamUser.GetEncryptedAppTicket(ticket, ticket.Length, out pcbTicket);
                        // We have to massage the array to only return what we want.
                        ticket = ticket.Take((int)pcbTicket).ToArray();

                        tcs.SetResult(ticket);
                    }
                    else
                    {
                        tcs.SetException(new System.InvalidOperationException());
                    }

                    // The CallResult is held in a field until the callback fires so it stays alive
                    // while waiting, and it is released once the ticket task is settled.
                    ticketResponse = null;                        
                });
            }
            else
            {
                //Create an exception to break.
                tcs.SetException(new System.InvalidOperationException());
            }
            return ticketTask;
        }


        /// <summary>
        /// Steam and Tachyon callbacks run only when pumped. Without this loop neither the ticket
        /// request nor the Tachyon RunAsTask calls would ever complete.
        /// </summary>
        private void CallBackThread(object obj)
        {
            while (!stopThread)
            {
                SteamAPI.RunCallbacks();

                Tachyon.RunCallbacks();
                // Pumps roughly ten times a second. A shorter sleep lowers callback latency but
                // costs CPU.
                Thread.Sleep(100);
            }
        }

        private static AboutWindow aboutWindow;
        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only one About window exists at a time. Closing it clears the field so the next
            // click creates a new one.
            if (aboutWindow == null)
            {
                aboutWindow = new AboutWindow();
                aboutWindow.Closed += (a, b) => aboutWindow = null;
                aboutWindow.Show();
            }
            else
            {
                aboutWindow.Show();
                aboutWindow.Focus();
            }
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown(0);
        }

        private static ChatWindow chatWindow;
        /// <summary>
        /// Follows the same single-instance pattern as the About window.
        /// </summary>
        private void ChatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (chatWindow == null)
            {
                chatWindow = new ChatWindow();
                chatWindow.Closed += (a, b) => chatWindow = null;
                chatWindow.Show();
            }
            else
            {
                chatWindow.Show();
                chatWindow.Focus();
            }
        }

        public void ChangeTaskbarIcon(MatchStatus matchStatus)
        {
            // Acts only on a change of status, so the balloon tip shows once when matches appear,
            // not on every ten-second poll.
            if (matchStatus != currentStatus)
            {
                currentStatus = matchStatus;
                // The icon key comes from the enum name in lower case, so only Match ("match") and
                // NoMatch ("nomatch") have icons. Passing SoonToBeMatch would throw
                // KeyNotFoundException.
                tb.Icon = icons[matchStatus.ToString().ToLower()];
                tb.ToolTipText = (currentStatus == MatchStatus.Match ? "Escalation: Matching player currently searching..." : "Escalation: No matches currently available");

                if ( currentStatus == MatchStatus.Match)
                    tb.ShowBalloonTip( "Match Found" , "There is currently someone looking for a match", BalloonIcon.Info);
            }
        }

        private async Task StartCheckMatchesTask()
        {
            await LoadGameList();

            updateMatchMakerList = new SmartDispatcherTimer();
            // A non-reentrant timer skips a tick while the previous fetch is still running, so
            // list updates never overlap.
            updateMatchMakerList.IsReentrant = false;
            updateMatchMakerList.Interval = TimeSpan.FromSeconds(10);
            updateMatchMakerList.TickTask = UpdateMatchMakerList_Tick;
            updateMatchMakerList.Start();
        }

        private async Task UpdateMatchMakerList_Tick()
        {
            await LoadGameList();                
        }

        private async Task LoadGameList()
        {
            // this is the api version used by the live tachyon service. This version will continue to  exist
            // while older versions will retired once clients are no longer using them.
            // 2641 is a product id defined by tachyon.
            // There is a bug in HttpClient that it caches calls to the server so the ticks added to the URL to make the call unique
            string ticks = DateTime.UtcNow.Ticks.ToString();
            string currentList = await httpClient.GetStringAsync(
                    $"https://{tachyonEnvironment.url}/v1/products/2641/matchmaking/currentplayers?t=" + ticks);

                
            JObject currentListObj = JObject.Parse(currentList);
            // Rebuilt from scratch on each poll. Numbering restarts at "Ranked 1", so a name can
            // refer to a different search after a refresh.
            rankedGamesList.Clear();
            // The player count is read as text and parsed, so a missing or non-integer
            // "playerCount" throws here, and the ranked list stays cleared.
            if (int.Parse(currentListObj["playerCount"].ToString()) > 0)
            {
                int rankedGameCounter = 1;
                foreach (var match in currentListObj["searchingTeams"])
                {
                    // Each search is taken from its first team. The first player in that team is
                    // treated as the host.
                    string hostPersona = match["teams"][0]["players"][0]["persona"].ToString();
                    // Queues the lookup without awaiting it, which lets the host and every
                    // excluded player be fetched in parallel before the single WhenAll below.
                    LookupPersonaName(hostPersona);
                    var excludedPlayers = match["teams"][0]["excludedPlayers"].ToObject<List<string>>();
                    foreach( var ep in excludedPlayers)
                        LookupPersonaName(ep);

                    // Waits on every persona lookup queued so far, not only this team's, so the
                    // dictionary reads below cannot miss a key. The list is cleared afterwards, so a
                    // failed lookup fails this poll only and is tried again on the next one.
                    try
                    {
                        await Task.WhenAll(personaIdLookupTasks);
                    }
                    finally
                    {
                        personaIdLookupTasks.Clear();
                    }
                    rankedGamesList.Add(new MatchMakerItem()
                    {
                        Name = "Ranked " + rankedGameCounter,
                        TimeWaiting = DateTime.UtcNow - DateTime.Parse(match["teams"][0]["joinTime"].ToString()),
                        Host = this.personaIdToNameLookup[hostPersona],
                        HostPersonaId = Guid.Parse(hostPersona),
                        Exempt = String.Join(",", match["teams"][0]["excludedPlayers"].ToObject<List<string>>().Select(ep => personaIdToNameLookup[ep])),
                        ExemptPersonaIds = match["teams"][0]["excludedPlayers"].ToObject<List<Guid>>()
                    });
                    rankedGameCounter++;
                }
            }

            CombineLists();
        }

        private void CombineLists()
        {
            CombinedGamesList.Clear();
            // Ranked searches hosted by this user, or that exclude this user, are hidden because
            // the user cannot join them. Custom games are added without filtering.
            foreach (MatchMakerItem game in rankedGamesList.Where(g => g.HostPersonaId != this.TachyonPersonaId && !g.ExemptPersonaIds.Contains(this.TachyonPersonaId)))
                CombinedGamesList.Add(game);
            foreach (MatchMakerItem game in customGamesList)
                CombinedGamesList.Add(game);
            // Any listed game turns the icon green and shows the tooltip. With an empty list it
            // reverts to white.
            if (CombinedGamesList.Count > 0)
                ChangeTaskbarIcon(MatchStatus.Match);
            else
                ChangeTaskbarIcon(MatchStatus.NoMatch);
        }

        private async Task<string> GetPersonaName(string personaId)
        {
            // Only a finished lookup fills the cache. Two lookups for the same id started before
            // either completes both go to the server, and the second Add throws on the duplicate
            // key.
            if (personaIdToNameLookup.ContainsKey(personaId))
                return personaIdToNameLookup[personaId];

            string player = await httpClient.GetStringAsync(
                $"https://{tachyonEnvironment.url}/v1/personas/" + personaId);
            JObject playerObj = JObject.Parse(player);
            string name = playerObj["name"].ToString();
            personaIdToNameLookup.Add(personaId, name);
            return name;
        }

        private async Task LookupPersonaName(string personaId)
        {
            personaIdLookupTasks.Add( GetPersonaName(personaId));
        }

        private async Task<Guid> GetTachyonPersonaId(ulong steamId)
        {
            // This call converts the steamID to a tachyon persona ID.

            string player = await httpClient.GetStringAsync(
                $"https://{tachyonEnvironment.url}/v1/personas/find?providerId=" + steamId.ToString() + "&providerTypeId=2");
            JObject playerObj = JObject.Parse(player);
            return Guid.Parse(playerObj["personaId"].ToString());
        }
    }

    public class MatchMakerItem
    {
        public string Name { get; set; }
        public TimeSpan TimeWaiting { get; set; }
        public string Host { get; set; }        
        public Guid HostPersonaId { get; set; }
        public string Exempt { get; set; }
        public List<Guid> ExemptPersonaIds { get; set; }
    }
}
