/*
 * Shows a single chat room. On load it subscribes to chat and room-membership notifications, joins
 * one fixed room, lists the members returned for it and then appends incoming messages to a text
 * block. Notifications arrive through callbacks and are passed to the window's dispatcher before
 * they touch ChatText or ChatParticipantList, which the participant list binds to through
 * DataContext. The joined room id is kept in the Channel tooltip. Sending and leaving both read it
 * back, and both do nothing until a join has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Jalmetro.TachyonNET;
using static Jalmetro.TachyonNET.Chat;
using System.Runtime.InteropServices;

namespace EscalationBrowser
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Removes every element matching condition and returns how many were removed. The matches
        /// are first copied to a list, because removing items while enumerating the collection
        /// itself would throw. Example: for items 1, 2, 3 and the condition x &gt; 1, it removes 2
        /// and 3 and returns 2.
        /// </summary>
        public static int Remove<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            var itemsToRemove = coll.Where(condition).ToList();

            foreach (var itemToRemove in itemsToRemove)
            {
                coll.Remove(itemToRemove);
            }

            return itemsToRemove.Count;
        }
    }

    /// <summary>
    /// Interaction logic for ChatWindow.xaml
    /// </summary>
    public partial class ChatWindow : Window
    {
        /// <summary>
        /// Kept in fields so both registrations stay referenced while the window is open;
        /// Window_Unloaded clears them.
        /// </summary>
        private Callback<ChatNotification_t> chatResponse;
        private Callback<RoomPersonaNotification_t> roomPersonaResponse;

        /// <summary>
        /// ChatParticipantList is the window's DataContext, so it is changed only on the UI thread,
        /// and the notification handlers dispatch before they edit it.
        /// </summary>
        public ObservableCollection<ChatParticipant> ChatParticipantList = new ObservableCollection<ChatParticipant>();

        public class ChatParticipant
        {
            public string Name { get; set; }
            public Guid PersonaId { get; set; }
        }

        public ChatWindow()
        {
            InitializeComponent();

            DataContext = ChatParticipantList;
        }

        /// <summary>
        /// Callbacks are registered before the join starts, so notifications that arrive while the
        /// join is being awaited are already handled.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RegisterForCallbacks();
            try
            {
                await JoinGeneralChat();
            }
            catch (Exception ex)
            {
                // A failed join or persona list closes the window instead of crashing the app.
                MessageBox.Show(string.Format("Could not join the chat: {0}", ex.Message));
                Close();
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The room id was stored as the channel tooltip when the room was joined; it is unset
            // while no join has finished.
            if (Channel.ToolTip != null)
                Chat.LeaveRoom(Guid.Parse(Channel.ToolTip.ToString()));

            chatResponse = null;
            roomPersonaResponse = null;
        }

        /// <summary>
        /// Dispatcher.Invoke runs each handler on the window's UI thread and blocks the raising
        /// thread until the handler finishes, so ChatText and ChatParticipantList are only touched
        /// from the UI thread.
        /// </summary>
        private void RegisterForCallbacks()
        {
            chatResponse =
                Chat.RegisterForChatCallbacks(msg =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ProcessChatCallback(msg);
                    }));
                });

            roomPersonaResponse =
                Chat.RegisterForRoomPersonaCallbacks(msg =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ProcessRoomPersonaCallback(msg);
                    }));
                });
        }

        /// <summary>
        /// Any failed call surfaces as an exception from RunAsTask and reaches the catch in
        /// Window_Loaded. The room id is written to the tooltip only after the join has succeeded,
        /// so later steps can test the tooltip for null to tell whether a room was joined.
        /// </summary>
        private async Task JoinGeneralChat()
        {
            Guid roomId = Chat.GetCrossOverProductMetaRoomId(0, 2641);
            var joinResponse = await Chat.JoinRoom(roomId).RunAsTask<JoinRoomResponse_t>();

            Console.WriteLine(string.Format("Joined Room: {0}, id: {1}", joinResponse.roomName, joinResponse.roomId));

            Channel.Text = joinResponse.roomName;
            Channel.ToolTip = joinResponse.roomId;
            AddMessage("", string.Format("Joined room ({0})", joinResponse.roomName), MessageType.Announcement);
            AddMessage("", string.Format("{0}", joinResponse.messageOfTheDay), MessageType.Announcement);

            var personaListResponse = await Chat.GetRoomPersonaList(joinResponse.roomId, 0, 10).RunAsTask<RoomPersonaListResponse_t>();
            string personaList = string.Join(", ", personaListResponse.Personas.Select(p => p.ProviderId));
            // Persona ids are converted to Guid through their string form, the same way
            // ProcessRoomPersonaCallback converts them, so a later Leave matches the entry added
            // here.
            foreach (var p in personaListResponse.Personas) ChatParticipantList.Add(new ChatParticipant { PersonaId = Guid.Parse(p.Id.ToString()), Name = p.ProviderId });
            Console.WriteLine(string.Format("Room Count: {0}, players: {1}", personaListResponse.TotalCount, personaList));

            Message.Focus();
        }

        /// <summary>
        /// Return sends the current text. Send_Click never reads its event args, so passing null is
        /// enough.
        /// </summary>
        private void Message_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                Send_Click(sender, null);
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // Until the join has finished there is no room to send to.
            if (Channel.ToolTip == null)
                return;
            Chat.SendRoomChatMessage(Guid.Parse(Channel.ToolTip.ToString()), Message.Text);
            Message.Text = "";
            Message.Focus();
        }

        private void ProcessChatCallback(ChatNotification_t msg)
        {
            AddMessage(msg.source.ProviderId, msg.body, msg.messageType);
        }

        /// <summary>
        /// Enter adds a participant, and Leave removes every entry with the same persona id. Other
        /// event types are ignored. A repeated Enter adds a duplicate entry, and a later Leave
        /// removes all copies of it.
        /// </summary>
        private void ProcessRoomPersonaCallback(RoomPersonaNotification_t msg)
        {
            Guid personaId = Guid.Parse(msg.persona.Id.ToString());
            switch(msg.eventType)
            {
                case EventType.Enter:
                    ChatParticipantList.Add(new ChatParticipant { PersonaId = personaId, Name = msg.persona.ProviderId });
                    break;

                case EventType.Leave:
                    ChatParticipantList.Remove(p => p.PersonaId == personaId);
                    break;
            }
        }

        /// <summary>
        /// Appends one line per message to ChatText and scrolls to the end. Announcements show only
        /// the body. Room messages show the sender, then the body, and the sender is blue when it
        /// equals the app's SteamName. Private messages show a navy prefix before the body. Any
        /// other message type still adds an empty line break.
        /// </summary>
        private void AddMessage(string source, string body, MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Announcement:
                    ChatText.Inlines.Add(body);
                    break;

                case MessageType.Room:
                    var sourceRun = new Run(string.Format("{0}", source));
                    if (source == ((App)App.Current).SteamName) sourceRun.Foreground = Brushes.DodgerBlue;
                    ChatText.Inlines.Add(sourceRun);
                    ChatText.Inlines.Add(string.Format(": {0}", body));
                    break;

                case MessageType.Private:
                    ChatText.Inlines.Add(new Run(string.Format("PM From {0}:", source)) { Foreground = Brushes.Navy });
                    ChatText.Inlines.Add(body);
                    break;
            }

            ChatText.Inlines.Add(new LineBreak());
            ChatTextScrollViewer.ScrollToBottom();
        }

        /// <summary>
        /// Opens the selected participant's profile page, keyed by persona id, in the default
        /// browser; with no selection it does nothing.
        /// </summary>
        private void ViewProfileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var participant = (ChatParticipant)ParticipantList.SelectedItem;
            if (participant == null)
                return;
            System.Diagnostics.Process.Start("http://www.ashesofthesingularity.com/metaverse#/personas/" + participant.PersonaId.ToString());
        }
    }
}
