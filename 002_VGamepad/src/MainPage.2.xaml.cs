/*
 * Sends this device's controller input to a server over one shared TCP socket, and reacts to
 * connection changes and to shock commands sent back. Connect builds or reuses clientSocket under
 * connectLock, ConnectCallback starts the receive loop, and ShowConnectedLED turns the indicator
 * green and registers the device once the password check has passed. Button, trigger, joystick and
 * touch handlers all feed StartCommunicating, which frames each message as deviceName@message~ and
 * falls back to Connect or HandleReconnect when the socket is down. The shared attempt counter
 * rises on failures and is cleared by successful sends, and ReEnterIP offers a new server address
 * once it passes four. Two SkiaSharp gauges redraw from slider changes and stored step settings,
 * and a rearrange mode turns taps into control selection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Plugin.StoreReview;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns at once and does its work on a thread-pool task, so a caller on the UI thread is
        /// not blocked; the connection itself completes later in ConnectCallback. With no socket it
        /// builds one when an address is known, and with an existing socket it disconnects it and
        /// begins connecting the same object again to the held address and currentPort.
        /// </summary>
        public void Connect()
        {
            Task.Run(() =>
            {
                // One call at a time builds, replaces or connects the socket.
                lock (connectLock)
                {
                    try
                    {
                        // A null socket means either the first run or a reset by GetIPfromUser,
                        // ReEnterIP, HandleReconnect or the catch below.
                        if (clientSocket == null)
                        {
                            // With neither a held nor a stored address the user is asked after 5
                            // seconds; the timer lambda returns false, so it fires only once. No
                            // socket is built on this pass, because the address is still empty at
                            // the build check below.
                            if (string.IsNullOrEmpty(serverIPaddress.ToString()) && !Preferences.Default.ContainsKey("ServerIPAddress"))
                            {
                                Dispatcher.StartTimer(TimeSpan.FromSeconds(5.0), () =>
                                {
                                    GetIPfromUser(true);
                                    return false;
                                });
                            }
                            if (string.IsNullOrEmpty(serverIPaddress.ToString()) && Preferences.Default.ContainsKey("ServerIPAddress"))
                            {
                                // Loading the stored address before the build step lets a restart
                                // reconnect without prompting.
                                serverIPaddress = TryGetSetting("ServerIPAddress", "");
                                SetServerIPValueText(serverIPaddress.ToString());
                            }
                            if (!string.IsNullOrEmpty(serverIPaddress.ToString()))
                            {
                                // IPv4 TCP only. NoDelay turns off Nagle batching, so short button
                                // messages go out at once rather than waiting to be merged with
                                // later ones.
                                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                clientSocket.NoDelay = true;
                                clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, bufferSize);
                                clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, bufferSize);
                                // IPAddress.Parse throws on a malformed address, which lands in
                                // the catch below and leads to another try 300 ms later.
                                clientSocket.BeginConnect(new IPEndPoint(IPAddress.Parse(serverIPaddress.ToString()), currentPort), new AsyncCallback(ConnectCallback), clientSocket);
                            }

                        }
                        else
                        {
                            // DisconnectFromServer passes true to Disconnect, which keeps the
                            // socket reusable so BeginConnect can run again on the same object; on
                            // a socket that is not connected it does nothing and BeginConnect is
                            // tried directly.
                            DisconnectFromServer();
                            clientSocket.BeginConnect(new IPEndPoint(IPAddress.Parse(serverIPaddress.ToString()), currentPort), new AsyncCallback(ConnectCallback), clientSocket);

                        }
                        // Connected is read right after BeginConnect returns, before the
                        // asynchronous connect has necessarily finished, so this reflects that
                        // moment; ShowConnectedLED also needs the password flags before it shows
                        // green.
                        if (clientSocket != null && clientSocket.Connected)
                        {
                            ShowConnectedLED(true);
                        }
                        else
                        {
                            ShowConnectedLED(false);
                        }
                    }
                    catch
                    {
                        // Any failure drops the socket and calls Connect again 300 ms later.
                        ShowConnectedLED(false);
                        clientSocket?.Close();
                        clientSocket = null;
                        // The lock is released as soon as this catch returns; the follow-up
                        // Connect queues a new task that takes the lock afresh.
                        WaitForConnection(300).ContinueWith(t => Connect());
                    }
                }
            });
        }

        /// <summary>
        /// Announces the device with a line id=&lt;name&gt;,&lt;theme&gt;,&lt;os&gt;, for example
        /// id=A1B2C3,xbox,android, then starts the receive loop two seconds later. Every exception,
        /// including one from GetDeviceName, is swallowed here.
        /// </summary>
        private void RegisterDevice()
        {
            byte[] sendBuffer;
            try
            {
                sendBuffer = null;
                deviceName = GetDeviceName();
                // Any theme whose name contains xbox in any letter case maps to xbox; every other
                // theme is reported as ps.
                var theme = controllerTheme.ToString().ToLower().Contains("xbox") ? "xbox" : "ps";
                // Every platform other than Android is reported as ios.
                var OS = DeviceInfo.Platform == DevicePlatform.Android ? "android" : "ios";
                sendBuffer = Encoding.ASCII.GetBytes("id=" + deviceName + "," + theme + "," + OS);
                // The send is skipped when the poll finds the peer closed, but the receive loop
                // below is still scheduled.
                if (clientSocket != null && SocketConnected(clientSocket))
                {
                    // SendAsync is not awaited, so a failed send ends up in the returned task
                    // rather than in this try block.
                    clientSocket.SendAsync(sendBuffer, SocketFlags.None);
                }
                sendBuffer = null;
                // Runs once on the UI dispatcher because the lambda returns false. A new
                // CancellationToken is the default token, which is never cancelled, so nothing
                // stops the loop through it.
                Dispatcher.StartTimer(TimeSpan.FromSeconds(2.0), () =>
                {
                    try
                    {
                        sendBuffer = new byte[clientSocket.ReceiveBufferSize];
                        CancellationToken cancellationToken = new CancellationToken();
                        StartReceivingAsync(clientSocket, cancellationToken);
                    }
                    catch
                    {
                    }
                    return false;
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when BeginConnect finishes.
        /// </summary>
        private void ConnectCallback(IAsyncResult AR)
        {
            try
            {
                // EndConnect rethrows a failed connect, so the receive loop below is started only
                // for a socket that did connect.
                clientSocket.EndConnect(AR);
                byte[] sendBuffer = new byte[clientSocket.ReceiveBufferSize];
                CancellationToken cancellationToken = new CancellationToken();
                StartReceivingAsync(clientSocket, cancellationToken);
            }
            catch
            {
                // A refused or failed connect is a failed attempt, which ReEnterIP counts.
                attempt++;
            }
        }

        /// <summary>
        /// Keeps the last six characters of player.GetDeviceID() and then deletes whatever the
        /// regex field matches, so the result can be shorter than six characters.
        /// </summary>
        private string GetDeviceName()
        {
            string devicename = player.GetDeviceID();
            // An ID shorter than six characters makes Substring throw, which RegisterDevice's
            // catch absorbs.
            return regex.Replace(devicename.Substring(devicename.Length - 6), "");
        }



        /// <summary>
        /// Sends one framed message on a thread-pool task. Every key except a single space is
        /// wrapped, so pressed:A from device A1B2C3 goes out as A1B2C3@pressed:A~, while a lone
        /// space is sent bare. With the default null key the frame is A1B2C3@~, since concatenating
        /// null adds nothing.
        /// </summary>
        public void StartCommunicating(string key = null)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        // While the password is marked wrong nothing is sent; each call asks
                        // Connect to start over instead.
                        if (!wrongPass)
                        {
                            if (SocketConnected(clientSocket))
                            {
                                byte[] bytesToSend = Encoding.ASCII.GetBytes(key != " " ? deviceName + "@" + key + "~" : key);
                                clientSocket.SendAsync(bytesToSend, SocketFlags.None);
                                // A message handed to the socket counts as success and clears the
                                // failure count that HandleReconnect and ReEnterIP read; the LED
                                // still turns green only after the password check.
                                attempt = 0;
                                ShowConnectedLED(true);
                            }
                            else
                            {
                                ShowConnectedLED(false);
                                Connect();
                            }
                        }
                        else
                        {
                            ShowConnectedLED(false);
                            Connect();
                        }
                    }
                    catch
                    {
                        // Exceptions thrown on the task are routed to HandleReconnect.
                        HandleReconnect();
                    }
                });
            }
            catch
            {
                // Only covers a failure to queue the task itself.
                HandleReconnect();
            }
        }

        /// <summary>
        /// The handlingReconnect flag drops calls that arrive while one is being handled. Below
        /// five counted attempts it just calls Connect, which reuses the socket; from the fifth on
        /// it closes and discards the socket so Connect builds a fresh one.
        /// </summary>
        private void HandleReconnect()
        {
            if (!handlingReconnect)
            {
                handlingReconnect = true;
                ShowConnectedLED(false);
                attempt++;
                // The counter is not reset here, so later failures keep taking the rebuild path
                // until a successful send or a green LED clears it.
                if (attempt < 5)
                {
                    Connect();
                }
                else
                {
                    if (clientSocket != null)
                    {
                        // Close also takes a socket that was never connected, and releases it.
                        clientSocket.Close();
                    }
                    clientSocket = null;
                    Connect();
                }
                // Connect only queues its work, so the flag is cleared almost at once and does not
                // cover the reconnection itself.
                handlingReconnect = false;
            }

        }

        /// <summary>
        /// Asks for the server address with an action sheet and then a prompt, on the UI thread. A
        /// typed answer, valid or not, falls through to the reset at the end of the lambda, while
        /// cancel, No and Help return with getIPInUse still set, so later calls do nothing until
        /// ReEnterIP clears it.
        /// </summary>
        public async void GetIPfromUser(bool firstUse = false)
        {
            if (!getIPInUse)
            {
                getIPInUse = true;
                RunOnUiThread(async () =>
                {
                    // Does nothing when an address is already held or another sheet is open, and a
                    // later call asks again.
                    if (string.IsNullOrEmpty(serverIPaddress?.ToString()) && !otherSheetVisible)
                    {
                        // DisplayActionSheet returns the text of the chosen button, which is
                        // compared below.
                        var answer = await DisplayActionSheet("IP Address Required. Would you like to enter your computer's IP address now?", "Yes", "No", "Help");
                        if (answer == "Yes")
                        {
                            // Input is capped at 18 characters and uses the URL keyboard, which
                            // offers digits and dots.
                            string result = await DisplayPromptAsync("Server IP Address", "Please enter the IP showed on your computer in the VGamepad server app. Go to Settings and hit Help for more info.", "Save", "Cancel", "Ex 192.168.68.100", 18, Keyboard.Url);
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                // On a bad format the old address and socket stay in place, and
                                // Connect retries with them.
                                if (!ValidateIPv4(result))
                                {
                                    await ShowAlertAsync("Wrong IP Format!", "Warning");
                                    Connect();
                                }
                                else
                                {
                                    // The socket is disconnected and discarded before the new
                                    // address is set, so Connect takes its build branch and
                                    // targets the new address instead of reconnecting the old
                                    // endpoint.
                                    RemoveSetting("ServerIPAddress");
                                    serverIPaddress = "";
                                    DisconnectFromServer();
                                    clientSocket = null;
                                    serverIPaddress = result;
                                    SetServerIPValueText(serverIPaddress.ToString());
                                    Preferences.Default.Set("ServerIPAddress", serverIPaddress.ToString());
                                    // GetPassFromUser is called without await, so Connect below
                                    // starts right away.
                                    if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
                                    {
                                        GetPassFromUser();
                                    }
                                    Connect();
                                }
                                // Overwritten by the reset at the end of the lambda, since this
                                // branch does not return.
                                getIPInUse = true;
                                player.FullScreen();
                            }
                            else
                            {
                                getIPInUse = true;
                                player.FullScreen();
                                return;
                            }

                        }
                        else if (answer == "Help")
                        {
                            getIPInUse = true;
                            // Help opens a help page through Launcher and returns without clearing
                            // getIPInUse.
                            await Launcher.OpenAsync(new Uri("https://vgamepad.example/help"));
                            return;
                        }
                        else
                        {
                            getIPInUse = true;
                            player.FullScreen();
                            return;
                        }
                        getIPInUse = false;
                    }
                    else
                    {
                        getIPInUse = false;
                    }

                });
            }


        }

        /// <summary>
        /// Content is checked so a call arriving before the page content exists leaves the label
        /// alone.
        /// </summary>
        private void SetServerIPValueText(string value)
        {
            RunOnUiThread(() =>
            {
                if (Content != null)
                {
                    ServerIPValue.Text = value;
                    OnPropertyChanged("ServerIPValue");
                }
            });
        }


        /// <summary>
        /// Green needs all three of connected, no wrong password and a received correct password;
        /// anything else shows red and clears registered, so the next green state registers the
        /// device again. The work runs on the UI thread, and the outer catch covers only the
        /// hand-off.
        /// </summary>
        private void ShowConnectedLED(bool connected)
        {
            try
            {
                RunOnUiThread(() =>
                {
                    if (Content != null)
                    {
                        if (connected && !wrongPass && correctPassReceived)
                        {
                            // Reaching green clears the failure count.
                            attempt = 0;
                            if (!registered)
                            {
                                RegisterDevice();
                            }
                            if (RedLED != null)
                            {
                                RedLED.IsVisible = false;
                            }
                            if (GreenLED != null)
                            {
                                GreenLED.IsVisible = true;
                                // deviceConnected follows the visible LED and changes only when
                                // that LED element exists.
                                deviceConnected = true;
                                MakeGlowLED();
                                // Counts toward the review prompt; IncreaseSuccess does anything
                                // only while notStored is set.
                                IncreaseSuccess();
                            }
                        }
                        else
                        {

                            // Clearing registered makes the next green state call RegisterDevice
                            // again.
                            registered = false;
                            if (RedLED != null)
                            {
                                RedLED.IsVisible = true;
                                deviceConnected = false;
                            }

                            if (GreenLED != null)
                            {
                                GreenLED.IsVisible = false;
                            }
                        }
                        OnPropertyChanged("GreenLED");
                        OnPropertyChanged("RedLED");

                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one to the persisted success count and asks for a review once the count passes 10.
        /// For example a stored 10 becomes 11, which triggers RequestForReviewAsync, and 11 is then
        /// written back.
        /// </summary>
        private async void IncreaseSuccess()
        {
            if (notStored)
            {
                // Cleared before any await, so a second call during the review prompt cannot count
                // the same success twice.
                notStored = false;
                numberOfSuccessObject = TryGetSetting("NumberOfSuccess", "");
                if (!string.IsNullOrEmpty(numberOfSuccessObject?.ToString()))
                {
                    // An empty stored value leaves the in-memory numberOfSuccess as the starting
                    // point.
                    numberOfSuccess = Convert.ToInt32(numberOfSuccessObject);
                }
                numberOfSuccess++;
                if (numberOfSuccess > 10)
                {
                    await RequestForReviewAsync();
                }
                RemoveSetting("NumberOfSuccess");
                Preferences.Default.Set("NumberOfSuccess", numberOfSuccess);
            }
        }

        /// <summary>
        /// Skipped while a game is running, which SendShock marks when vibration arrives. iOS asks
        /// for the in-app review each time this is reached; other platforms show an alert and open
        /// the store page only while TryGetSetting returns null for Reviewed, then store it so it
        /// happens once.
        /// </summary>
        private async Task RequestForReviewAsync()
        {
            if (!gameInProgress)
            {

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await CrossStoreReview.Current.RequestReview(false);
                }
                else
                {
                    reviewedObject = TryGetSetting("Reviewed", "");
                    if (reviewedObject == null)
                    {
                        await ShowAlertAsync("Please show your support by leaving us a 5 star review. Thank you!", "Review");
                        CrossStoreReview.Current.OpenStoreReviewPage("com.example.VGamepadFree");
                        RemoveSetting("Reviewed");
                        Preferences.Default.Set("Reviewed", "true");
                    }
                }
            }
        }

        /// <summary>
        /// Shows at most one alert at a time; a call while one is open is dropped. The dialog runs
        /// inside RunOnUiThread without being awaited here, so the returned task does not wait for
        /// the user to close it.
        /// </summary>
        private async Task ShowAlertAsync(string alert, string title)
        {
            if (!alertConfigShown)
            {
                alertConfigShown = true;
                RunOnUiThread(async () =>
                {
                    await DisplayAlert(title, alert, "Ok");
                    // After the alert closes, fullscreen and the theme background are applied
                    // again.
                    alertConfigShown = false;
                    player.FullScreen();
                    ChangeBackground(controllerTheme.ToString());
                });
            }

        }

        /// <summary>
        /// Acts only after more than four counted failures and when no other instance is showing.
        /// Yes clears the held and stored address and discards the socket, so Connect finds nothing
        /// and schedules the address prompt; No just reconnects.
        /// </summary>
        private async void ReEnterIP()
        {
            if (!reEnterIPInUse && attempt > 4)
            {
                reEnterIPInUse = true;
                // The awaited alert lets other code run meanwhile; reEnterIPInUse keeps a second
                // prompt from stacking.
                if (await DisplayAlert("Not Connecting!", "Re-Enter Server IP?", "Yes", "No"))
                {
                    RemoveSetting("ServerIPAddress");
                    serverIPaddress = "";
                    // Asked for again from an empty state, as the change-IP button does, also after
                    // an earlier No to the address prompt.
                    getIPInUse = false;
                    DisconnectFromServer();
                    clientSocket = null;
                    Connect();
                }
                else
                {
                    Connect();
                }
                player.FullScreen();
                reEnterIPInUse = false;
                attempt = 0;
                // Runs after either branch, so Connect is queued twice on each path; the lock
                // inside Connect makes the two calls run one after the other.
                Connect();
            }
        }

        public bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString)) { return false; }
            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4) { return false; }
            byte tempForParsing;
            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }

        /// <summary>
        /// Polls for up to 1000 microseconds. In read mode Poll is true when data is waiting or
        /// when the peer has closed, so readable with nothing available is taken as closed. A null
        /// socket or any exception counts as not connected.
        /// </summary>
        bool SocketConnected(Socket s)
        {
            try
            {
                if (s != null)
                {
                    bool part1 = s.Poll(1000, SelectMode.SelectRead);
                    bool part2 = (s.Available == 0);

                    if (part1 && part2)
                        // connection is closed
                        return false;

                    // connection is alive
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// While the red LED shows, sends a release-all message; StartCommunicating reconnects when
        /// the socket is down.
        /// </summary>
        void CheckConnection()
        {
            if (RedLED.IsVisible)
            {
                StartCommunicating("released:allall");
            }
        }

        /// <summary>
        /// Reads a split server command: index 1 is the motor or led, index 2 the value. With more
        /// than four parts, indexes 2 to 4 are also read as red, green and blue, so index 2 serves
        /// as both value and red. A first part followed by led, 255, 0, 128 gives value 255 and
        /// colour 255, 0, 128.
        /// </summary>
        private void InterpretShock(string[] sections)
        {
            try
            {
                if (!sleep)
                {
                    // Fewer than three parts throw here and the catch drops the command; nothing
                    // is read while sleep is set.
                    motor = sections[1];
                    value = sections[2];
                    red = "";
                    green = "";
                    blue = "";
                    if (sections.Length > 4)
                    {
                        red = sections[2];
                        green = sections[3];
                        blue = sections[4];
                    }
                    // Convert.ToInt16 throws on a non-numeric value or one outside the short
                    // range, which also drops the command.
                    if (!string.IsNullOrEmpty(motor) && !string.IsNullOrEmpty(value))
                    {
                        SendShock(motor, Convert.ToInt16(value), red, green, blue);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Vibrates for positive values and sets the LED colour for the led motor. On Android the
        /// value scales the duration in milliseconds, so large with 100 vibrates for 300 ms, small
        /// for 200 ms and largeSmall for 400 ms.
        /// </summary>
        private async void SendShock(string motor, short v, string red, string green, string blue)
        {
            try
            {
                if (v > 0)
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        if (motor == "large")
                        {
                            gameInProgress = true;
                            showAds = false;
                            // Any vibration marks a game in progress and turns ads off, which also
                            // holds back the review prompt.
                            Vibration.Vibrate(v * 3);
                        }
                        if (motor == "small")
                        {
                            gameInProgress = true;
                            showAds = false;
                            Vibration.Vibrate(v * 2);
                        }
                        if (motor == "largeSmall")
                        {
                            gameInProgress = true;
                            showAds = false;
                            Vibration.Vibrate(v * 4);
                        }
                    }
                    else
                    {
                        if (motor == "large")
                        {
                            gameInProgress = true;
                            showAds = false;
                            // On other platforms player.VibrateAsync gets a fixed level per motor,
                            // whatever the value.
                            await player.VibrateAsync(2);
                        }
                        if (motor == "small")
                        {
                            gameInProgress = true;
                            showAds = false;
                            await player.VibrateAsync(1);
                        }
                        if (motor == "largeSmall")
                        {
                            gameInProgress = true;
                            showAds = false;
                            await player.VibrateAsync(3);
                        }
                    }
                }
                // This check sits outside the v > 0 branch, so led commands with value 0 still
                // arrive here.
                if (motor == "led")
                {
                    if (!string.IsNullOrEmpty(red) && !string.IsNullOrEmpty(green) && !string.IsNullOrEmpty(blue))
                    {
                        // Each component goes through Convert.ToInt16, so a non-numeric part
                        // throws and the catch drops the whole command.
                        Color customColor = Color.FromRgb(Convert.ToInt16(red), Convert.ToInt16(green), Convert.ToInt16(blue));
                        ChangeLEDColor(customColor);
                    }
                    else
                    {
                        // Without explicit RGB, values 0 to 5 pick a preset colour; any other
                        // value leaves the LED as it is.
                        if (v == 0)
                        {
                            ChangeLEDColor(Colors.GhostWhite);
                        }
                        else if (v == 1)
                        {
                            ChangeLEDColor(Colors.Red);
                        }
                        else if (v == 2)
                        {
                            ChangeLEDColor(Colors.Blue);
                        }
                        else if (v == 3)
                        {
                            ChangeLEDColor(Colors.Yellow);
                        }
                        else if (v == 4)
                        {
                            ChangeLEDColor(Colors.Green);
                        }
                        else if (v == 5)
                        {
                            ChangeLEDColor(Colors.Purple);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Completes an asynchronous send that used this callback; failures are ignored.
        /// </summary>
        private void SendCallback(IAsyncResult AR)
        {
            try
            {
                clientSocket.EndSend(AR);
            }
            catch
            {
            }
        }

        private void Wait(int duration)
        {
        }

        /// <summary>
        /// Completes after the delay, so a caller that awaits it or continues from it waits that long.
        /// </summary>
        private async Task WaitForConnection(int duration)
        {
            await Task.Delay(duration);
        }

        /// <summary>
        /// Disconnect(true) leaves the socket reusable for Connect's reconnect branch; a null or
        /// unconnected socket is left as is.
        /// </summary>
        public void DisconnectFromServer()
        {
            if (clientSocket != null && clientSocket.Connected)
            {
                clientSocket.Disconnect(true);
            }
        }

        /// <summary>
        /// Handles both Button and ImageButton: the cast to Button throws for an ImageButton, and
        /// the catch repeats the logic for it, keyed by ClassId instead of Text.
        /// </summary>
        void Button_Clicked(object sender, EventArgs e)
        {
            lastInteracted = DateTime.Now;
            try
            {
                button = (Button)sender;
                // In rearrange mode a tap selects the control for moving, after saving coordinates
                // and clearing every other selection; SettingButton and Guide still act as normal
                // buttons in that mode.
                if (reArrange && button.Text != "SettingButton" && button.Text != "Guide")
                {
                    SaveCustomCoordinates(false);
                    UnselectButtons();
                    UnselectCanvases();
                    UnselectJoysticks();
                    UnselectTouchButton();
                    selectedButton = button;
                    selectedButton.Opacity = 0.5;
                    selectedButton.BackgroundColor = color;
                }
                else
                {
                    TriggerButtonClick(button, true);
                }
            }
            catch
            {
                imageButton = (ImageButton)sender;
                if (reArrange && imageButton.ClassId != "SettingButton" && imageButton.ClassId != "Guide")
                {
                    SaveCustomCoordinates(false);
                    UnselectButtons();
                    UnselectCanvases();
                    UnselectJoysticks();
                    UnselectTouchButton();
                    selectedImageButton = imageButton;
                    selectedImageButton.Opacity = 0.5;
                    selectedImageButton.BackgroundColor = color;
                }
                else
                {
                    TriggerButtonClick(imageButton, true);
                }
            }
        }

        /// <summary>
        /// Ignored in rearrange mode so moving a control sends no input.
        /// </summary>
        void Button_Pressed(object sender, EventArgs e)
        {
            if (reArrange)
            {
                return;
            }

            try
            {
                // button2 is nulled for an ImageButton so the ternaries below fall through to
                // imageButton2.
                button2 = (Button)sender;
            }
            catch
            {
                button2 = null;
                imageButton2 = (ImageButton)sender;
            }
            lastInteracted = DateTime.Now;
            // The message is pressed: followed by the Button's Text or the ImageButton's ClassId,
            // framed by StartCommunicating.
            StartCommunicating("pressed:" + (button2 != null ? button2.Text : imageButton2.ClassId));
            PlayClickAsync();
            GiveFeedback();
            HighlightButton(button2 != null ? button2 : imageButton2);
            PersistAds();
        }

        /// <summary>
        /// Alternates on each call: when nextAd is interstitial it calls ShowAd with true and
        /// switches to reward, and any other value calls ShowAd with false and switches to
        /// interstitial.
        /// </summary>
        private void PersistAds()
        {
            try
            {
                if (nextAd == "interstitial")
                {
                    nextAd = "reward";
                    RunOnUiThread(() =>
                    {
                        // The lambda reads the button2 field when it runs on the UI thread, not
                        // when it is queued.
                        ShowAd(true, button2);
                    });
                }
                else
                {
                    nextAd = "interstitial";
                    RunOnUiThread(() =>
                    {
                        ShowAd(false, button2);
                    });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Default strength is 3; nothing happens while hasHaptic is off.
        /// </summary>
        private void GiveFeedback(int value = 3)
        {
            if (hasHaptic)
            {
                player.GiveHaptic(value);
            }
        }

        /// <summary>
        /// The highlight lasts until UnHighlightButton clears it on release.
        /// </summary>
        void HighlightButton(VisualElement button)
        {
            pressedButton = button;
            button.BackgroundColor = Colors.LightYellow;
        }

        /// <summary>
        /// Keeps the yellow highlight for 50 ms after release; skipped in rearrange mode so a
        /// selection colour set meanwhile is not wiped.
        /// </summary>
        async void UnHighlightButton(VisualElement button)
        {
            await Task.Delay(50);
            if (!reArrange)
            {
                button.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Mirrors Button_Pressed by sending released:&lt;id&gt; and clearing the highlight, and
        /// does nothing in rearrange mode.
        /// </summary>
        void Button_Released(object sender, EventArgs e)
        {
            if (reArrange)
            {
                return;
            }
            try
            {
                button3 = (Button)sender;
            }
            catch
            {
                button3 = null;
                imageButton3 = (ImageButton)sender;
            }
            StartCommunicating("released:" + (button3 != null ? button3.Text : imageButton3.ClassId));
            UnHighlightButton(button3 != null ? button3 : imageButton3);
        }

        /// <summary>
        /// Sends only the release message, with no rearrange check and no highlight change.
        /// </summary>
        void Button_Released2(object sender, EventArgs e)
        {
            try
            {
                button4 = (Button)sender;
            }
            catch
            {
                button4 = null;
                imageButton4 = (ImageButton)sender;
            }
            StartCommunicating("released:" + (button4 != null ? button4.Text : imageButton4.ClassId));
        }



        /// <summary>
        /// Performs a whole tap, sending pressed:&lt;Text&gt; with no matching release, then sound,
        /// haptics and visual feedback.
        /// </summary>
        void TriggerButtonClick(Button button, bool withSound)
        {
            lastInteracted = DateTime.Now;
            StartCommunicating("pressed:" + button.Text);
            if (withSound)
            {
                PlayClickAsync();
            }
            GiveFeedback();
            // Rec toggles the recording flag, shown as opacity 1.0 when on and 0.3 when off. Guide
            // and Touchpad dim to 0.2 for 150 ms, and every other button flashes yellow for 150
            // ms; each timer lambda returns false so it runs once.
            if (button.Text == "Rec")
            {
                if (!recording)
                {
                    button.Opacity = 1.0;
                    recording = true;
                }
                else
                {
                    button.Opacity = 0.3;
                    recording = false;
                }
            }
            else if (button.Text == "Guide" || button.Text == "Touchpad")
            {
                button.Opacity = 0.2;
                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button.Opacity = 1.0;
                    return false;
                });
            }
            else
            {
                button.BackgroundColor = Colors.LightYellow;
                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button.BackgroundColor = Colors.Transparent;
                    return false;
                });
            }
            // SettingButton does not advance the ad rotation.
            if (button.Text != "SettingButton")
            {
                PersistAds();
            }
        }

        /// <summary>
        /// Same steps as the Button overload, keyed by ClassId.
        /// </summary>
        void TriggerButtonClick(ImageButton button, bool withSound)
        {
            lastInteracted = DateTime.Now;
            StartCommunicating("pressed:" + button.ClassId);
            if (withSound)
            {
                PlayClickAsync();
            }
            GiveFeedback();
            if (button.ClassId == "Rec")
            {
                if (!recording)
                {
                    button.Opacity = 1.0;
                    recording = true;
                }
                else
                {
                    button.Opacity = 0.3;
                    recording = false;
                }
            }
            else if (button.ClassId == "Guide" || button.ClassId == "Touchpad")
            {
                button.Opacity = 0.2;
                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button.Opacity = 1.0;
                    return false;
                });
            }
            else
            {
                button.BackgroundColor = Colors.LightYellow;
                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button.BackgroundColor = Colors.Transparent;
                    return false;
                });
            }
            if (button.ClassId != "SettingButton")
            {
                PersistAds();
            }
        }

        /// <summary>
        /// Plays click.mp3 only while hasSound is on; playback errors are ignored.
        /// </summary>
        private void PlayClickAsync()
        {
            try
            {
                if (hasSound)
                {
                    player.PlayAudioFile("click.mp3");
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Each read of the property builds a new Action bound to the first joystick;
        /// GetJoystickData2 does the same for the second.
        /// </summary>
        public System.Action GetJoystickData => new System.Action(() =>
        {
            ExtractJoysticksData("JoystickControl");
        });

        public System.Action GetJoystickData2 => new System.Action(() =>
        {
            ExtractJoysticksData("JoystickControl2");
        });

        /// <summary>
        /// Sends the joystick's X, Y, distance, angle and force as the text of its labels, comma
        /// separated, for example JoystickControl,0.4,-0.2,0.45,333,0.6.
        /// </summary>
        private void ExtractJoysticksData(string controlName)
        {
            try
            {
                // Sent only while the socket reports Connected and every label exists; otherwise
                // the movement is dropped.
                if (clientSocket != null && clientSocket.Connected)
                {
                    if (controlName == "JoystickControl")
                    {
                        if (Xposition1 != null && Yposition1 != null && Distance1 != null && Angle1 != null && Force1 != null)
                        {
                            StartCommunicating(controlName + "," + Xposition1.Text + "," + Yposition1.Text + "," + Distance1.Text + "," + Angle1.Text + "," + Force1.Text);
                        }
                    }
                    else if (controlName == "JoystickControl2")
                    {
                        if (Xposition2 != null && Yposition2 != null && Distance2 != null && Angle2 != null && Force2 != null)
                        {
                            StartCommunicating(controlName + "," + Xposition2.Text + "," + Yposition2.Text + "," + Distance2.Text + "," + Angle2.Text + "," + Force2.Text);
                        }
                    }
                }
                // In rearrange mode the joystick is also selected; any name other than
                // JoystickControl selects number 2.
                if (reArrange)
                {
                    if (controlName == "JoystickControl")
                    {
                        JoystickSelected(1);
                    }
                    else
                    {
                        JoystickSelected(2);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// args is a shared field, and drawGaugeAsync reads it without awaiting anything, so the
        /// whole draw finishes before another paint event can replace it.
        /// </summary>
        async void OnCanvasViewPaintSurfaceAsync(object sender, SKPaintSurfaceEventArgs args1)
        {
            args = args1;
            await drawGaugeAsync();
        }

        async void OnCanvasViewPaintSurfaceAsync2(object sender, SKPaintSurfaceEventArgs args1)
        {
            args = args1;
            await drawGauge2Async();
        }

        /// <summary>
        /// InvalidateSurface schedules a paint event, which redraws the gauge with the new slider
        /// value.
        /// </summary>
        void sliderValueChanged(System.Object sender, ValueChangedEventArgs args)
        {
            if (canvas != null)
            {
                canvas.InvalidateSurface();
            }
        }

        void sliderValueChanged2(System.Object sender, ValueChangedEventArgs args)
        {
            if (canvas2 != null)
            {
                canvas2.InvalidateSurface();
            }
        }

        /// <summary>
        /// Redraws the first gauge onto the surface in args: background circle, rounded boxes, a
        /// dashed arrow, a dashed arc of widescreenGauge degrees from 175, and a knob whose angle
        /// comes from the stored TouchPadSteps setting. It also creates or refreshes the step and
        /// title labels. Nothing is awaited, so it runs synchronously.
        /// </summary>
        public async Task drawGaugeAsync()
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;
            var w = info.Width;
            var h = info.Height;
            var cx = w / 2f;
            var cy = h / 2f;
            // The circle's size follows the width only; the height sets only its vertical centre.
            var radius = cx;

            //clear the canvas / set the background colour
            canvas.Clear(SKColors.Transparent);

            //____________________________________________________<Background>____________________________________________________

            //DRAW BACKGROUND CIRCLE
            var circleFill = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse("#FF1c1c1c"),
                IsAntialias = true
            };
            var circleStroke = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF171717"),
                StrokeWidth = 30,
                IsAntialias = true
            };

            canvas.DrawCircle(cx, cy, radius - 15, circleFill);

            //DRAW BOX FOR TEXT
            var text = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF0F0F0F"),
                StrokeWidth = 60,
                IsAntialias = true,
            };
            // Centred on (radius, radius), which is the surface centre only on a square surface;
            // the numbers box below is centred on (cx, cy).
            var square = new SKRect(radius - 120, radius - 50, radius + 120, radius + 50);
            var roundedSquare = new SKRoundRect(square, 40, 40);
            canvas.DrawRoundRect(roundedSquare, text);

            //DRAW CIRCLE ARROW
            var arrowPath = new SKPath();
            arrowPath.MoveTo(333, 25);
            arrowPath.ArcTo(new SKRect(175, 175, radius + 5, radius + 5), -59, -58, false);
            arrowPath.LineTo(364, 98);
            arrowPath.LineTo(333, 25);
            arrowPath.Close();
            circleStroke.PathEffect = SKPathEffect.CreateDash(new float[] {
                                                                      42, 42}, 43);
            circleStroke.Style = SKPaintStyle.Stroke;
            circleStroke.Color = SKColor.Parse("#FF1b1b1b");
            canvas.DrawPath(arrowPath, circleStroke);

            //DRAW BOX FOR NUMBERS
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF57575b"),
                StrokeWidth = 22,
                IsAntialias = true
                                    };

            var x = (w / 2f) - 150;
            var y = (h / 2f) - 50;
            var width = 300;
            var height = 100;
            var square1 = new SKRect(x, y, x + width, y + height);
            var roundedSquare1 = new SKRoundRect(square1, 30, 30);
            canvas.DrawRoundRect(roundedSquare1, paint);
            //____________________________________________________</Background>___________________________________________________

            //____________________________________________________<Gauge>____________________________________________________

            //DRAW ARC
            float sweepAngle = 360;
            float _angle = 0;
            float aimAngle = (((float)slider.Value / 250) * 360) + 0;

            sweepAngle = ((sweepAngle * _angle) / aimAngle);
            var arcFill = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse("#FF171717"),
                IsAntialias = true,
                PathEffect = SKPathEffect.CreateDash(new float[] { 10.1f, 14 }, 33.6f),
            };

            // Built and added to the layout on the first draw only, showing 50. Later draws show
            // the slider value through Math.Round's default banker's rounding, so 127.6 gives 128
            // and 126.5 gives 126.
            if (labelStep == null)
            {
                labelStep = new Label();
                labelStep.ClassId = "labelStep";
                labelStep.TextColor = Colors.Gray;
                labelStep.HorizontalOptions = LayoutOptions.Center;
                labelStep.VerticalOptions = LayoutOptions.Center;
                labelStep.Text = "50";
                labelStep.FontSize = 40;
                labelStep.FontFamily = "RobotoCondensedRegular";

                AbsoluteLayout.SetLayoutBounds(labelStep, auxH);
                layout.Children.Add(labelStep);
            }
            else
            {

                labelStep.Text = Math.Round(slider.Value).ToString();
                labelStep.ClassId = "labelStep";
                labelStep.TextColor = Colors.Gray;
                labelStep.HorizontalOptions = LayoutOptions.Center;
                labelStep.VerticalOptions = LayoutOptions.Center;
                labelStep.FontSize = 40;
                labelStep.FontFamily = "RobotoCondensedRegular";
            }

            // The title label is added once and not touched on later draws.
            if (labelBar == null)
            {
                labelBar = new Label();
                labelBar.ClassId = "labelBar";
                labelBar.FontSize = 40;
                labelBar.Text = "Width";
                labelBar.TextColor = Colors.Green;
                labelBar.HorizontalOptions = LayoutOptions.Center;
                labelBar.FontFamily = "Robotoextralight";
                AbsoluteLayout.SetLayoutBounds(labelBar, auxH1);
                layout.Children.Add(labelBar);
            }

            if (player.widescreen())
            {
                var topFaceGradient = SKShader.CreateLinearGradient(new SKPoint(270, 170), new SKPoint(845, 170), new SKColor[] { SKColor.Parse("#FFb8b8b8"), SKColor.Parse("#FFdadada") }, new float[] { 0.0f, 5.8f }, SKShaderTileMode.Clamp);
                paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Shader = topFaceGradient
                };
            }
            else
            {
                paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = SKColor.Parse("#FF171717"),
                };

            }

            // The offset depends on device class, checked in this order; for phones it adds up
            // with the second Translate below, since canvas translations accumulate.
            if (largeTablet)
            {
                canvas.Translate(180, 58);
            }
            else if (tablet)
            {
                canvas.Translate(126, 55);
            }
            else if (player.widescreen())
            {
                canvas.Translate(170, 60);
            }
            else
            {
                canvas.Translate(270, 60);
            }
            // Skia measures arc angles in degrees clockwise from the positive x axis; the stroke
            // starts one degree after the fill.
            canvas.DrawArc(new SKRect(20, 20, 650, 650), 175, widescreenGauge, false, arcFill);
            var arcStroke = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF1b1b1b"),
                IsAntialias = true,
                PathEffect = SKPathEffect.CreateDash(new float[] { 10.1f, 14 }, 33.6f),
                StrokeWidth = 25
            };

            canvas.DrawArc(new SKRect(20, 20, 650, 650), 176, widescreenGauge, false, arcStroke);

            if (!largeTablet && !tablet)
            {
                canvas.Translate(30, 55);
            }
            // TouchPadSteps is stored as a string and missing means 500; a non-numeric value makes
            // Convert throw out of this method.
            double defaultValue = 500;
            if (Preferences.Default.ContainsKey("TouchPadSteps"))
            {
                defaultValue = Convert.ToDouble(Preferences.Default.Get<string>("TouchPadSteps", ""));
            }
            defaultValue -= 250;
            // Maps the setting onto the arc: res = (value - 250) * widescreenGauge / 1000 + 175.
            // With 750 and a 180-degree gauge, 500 * 180 / 1000 + 175 = 265.
            int res = Convert.ToInt32(((defaultValue * widescreenGauge) / 1000) + 175);
            var path = new SKPath();
            // Starts at (145 cos res + 325, 325 - 145 sin res), with res turned to radians; the
            // zero-sweep ArcTo then adds a straight segment to the point at angle res on the 30 to
            // 620 oval.
            path.MoveTo(((325 - 180) * (float)Math.Cos(Math.PI * res / 180) + 325), -(((325 - 180) * (float)Math.Sin(Math.PI * res / 180)) - 325));
            path.ArcTo(new SKRect(30, 30, 620, 620), res, 0, false);
            path.ArcTo(new SKRect(180, 180, 180, 180), 0, 0, false);
            var sk = new SKPaint
            {
                Color = SKColor.Parse("#FF333333"),
                StrokeWidth = 30.0f,
                Style = SKPaintStyle.Stroke,
                IsAntialias = true
            };

            // The knob drawn next is centred at (350 - 180 cos res, 180 sin res) before the canvas
            // offsets; with res 265 that is about (366, -179).
            canvas.DrawPath(path, sk);
            // DRAW BALL
            canvas.DrawCircle((float)(350 - (180) * Math.Cos(Math.PI * res / 180)), -(float)((350 - (180) * Math.Sin(Math.PI * res / 180))) + 350, 30, new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.White
            });

            //UNSELECT PREVIOUS BUTTONS
            if (reArrange)
            {
                // In rearrange mode every other selection is cleared and border1 is shown as the
                // selected canvas.
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();
                VisualElement border = (VisualElement)this.FindByName("border1");
                border.Opacity = 0.5;
                border.BackgroundColor = color;
                selectedCanvas = border;
            }
        }

        /// <summary>
        /// Same drawing as drawGaugeAsync for the second gauge, reading slider2, labelStep2,
        /// labelBar2 and the TouchPadSteps2 setting, which also defaults to 500.
        /// </summary>
        public async Task drawGauge2Async()
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;
            var w = info.Width;
            var h = info.Height;
            var cx = w / 2f;
            var cy = h / 2f;
            var radius = cx;

            //clear the canvas / set the background colour
            canvas.Clear(SKColors.Transparent);

            //____________________________________________________<Background>____________________________________________________

            //DRAW BACKGROUND CIRCLE
            var circleFill = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse("#FF1c1c1c"),
                IsAntialias = true
            };
            var circleStroke = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF171717"),
                StrokeWidth = 30,
                IsAntialias = true
            };

            canvas.DrawCircle(cx, cy, radius - 15, circleFill);

            //DRAW BOX FOR TEXT
            var text = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF0F0F0F"),
                StrokeWidth = 60,
                IsAntialias = true,
            };
            var square = new SKRect(radius - 120, radius - 50, radius + 120, radius + 50);
            var roundedSquare = new SKRoundRect(square, 40, 40);
            canvas.DrawRoundRect(roundedSquare, text);

            //DRAW CIRCLE ARROW
            var arrowPath = new SKPath();
            arrowPath.MoveTo(333, 25);
            arrowPath.ArcTo(new SKRect(175, 175, radius + 5, radius + 5), -59, -58, false);
            arrowPath.LineTo(364, 98);
            arrowPath.LineTo(333, 25);
            arrowPath.Close();
            circleStroke.PathEffect = SKPathEffect.CreateDash(new float[] {
                                                                      42, 42}, 43);
            circleStroke.Style = SKPaintStyle.Stroke;
            circleStroke.Color = SKColor.Parse("#FF1b1b1b");
            canvas.DrawPath(arrowPath, circleStroke);

            //DRAW BOX FOR NUMBERS
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF57575b"),
                StrokeWidth = 22,
                IsAntialias = true
                                    };
            var x = (w / 2f) - 150;
            var y = (h / 2f) - 50;
            var width = 300;
            var height = 100;
            var square1 = new SKRect(x, y, x + width, y + height);
            var roundedSquare1 = new SKRoundRect(square1, 30, 30);
            canvas.DrawRoundRect(roundedSquare1, paint);
            //____________________________________________________</Background>___________________________________________________
            //____________________________________________________<Gauge>____________________________________________________

            //DRAW ARC
            float sweepAngle = 360;
            float _angle = 0;
            float aimAngle = (((float)slider2.Value / 250) * 360) + 0;

            sweepAngle = ((sweepAngle * _angle) / aimAngle);
            var arcFill = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse("#FF171717"),
                IsAntialias = true,
                PathEffect = SKPathEffect.CreateDash(new float[] { 10.1f, 14 }, 33.6f),
            };

            // Added to the layout once, like labelStep, then refreshed with the rounded slider2
            // value.
            if (labelStep2 == null)
            {
                labelStep2 = new Label();
                labelStep2.ClassId = "labelStep2";
                labelStep2.TextColor = Colors.Gray;
                labelStep2.HorizontalOptions = LayoutOptions.Center;
                labelStep2.VerticalOptions = LayoutOptions.Center;
                labelStep2.Text = "50";
                labelStep2.FontSize = 40;
                labelStep2.FontFamily = "RobotoCondensedRegular";
                AbsoluteLayout.SetLayoutBounds(labelStep2, auxH);
                layout.Children.Add(labelStep2);
            }
            else
            {
                labelStep2.Text = Math.Round(slider2.Value).ToString();
                labelStep2.ClassId = "labelStep2";
                labelStep2.TextColor = Colors.Gray;
                labelStep2.HorizontalOptions = LayoutOptions.Center;
                labelStep2.VerticalOptions = LayoutOptions.Center;
                labelStep2.FontSize = 40;
                labelStep2.FontFamily = "RobotoCondensedRegular";
            }

            if (labelBar2 == null)
            {
                labelBar2 = new Label();
                labelBar2.ClassId = "labelBar2";
                labelBar2.FontSize = 40;
                labelBar2.Text = "Size";
                labelBar2.HorizontalOptions = LayoutOptions.Center;
                labelBar2.TextColor = Colors.Blue;
                labelBar2.FontFamily = "Robotoextralight";
                AbsoluteLayout.SetLayoutBounds(labelBar2, auxH1);
                layout.Children.Add(labelBar2);
            }

            if (player.widescreen())
            {
                var topFaceGradient = SKShader.CreateLinearGradient(new SKPoint(270, 170), new SKPoint(845, 170), new SKColor[] { SKColor.Parse("#FFb8b8b8"), SKColor.Parse("#FFdadada") }, new float[] { 0.0f, 5.8f }, SKShaderTileMode.Clamp);
                paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Shader = topFaceGradient
                };
            }
            else
            {
                paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = SKColor.Parse("#FF171717"),
                };

            }

            if (largeTablet)
            {
                canvas.Translate(180, 58);
            }
            else if (tablet)
            {
                canvas.Translate(126, 55);
            }
            else if (player.widescreen())
            {
                canvas.Translate(170, 60);
            }
            else
            {
                canvas.Translate(270, 60);
            }
            canvas.DrawArc(new SKRect(20, 20, 650, 650), 175, widescreenGauge, false, arcFill);
            var arcStroke = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FF1b1b1b"),
                IsAntialias = true,
                PathEffect = SKPathEffect.CreateDash(new float[] { 10.1f, 14 }, 33.6f),
                StrokeWidth = 25
            };

            canvas.DrawArc(new SKRect(20, 20, 650, 650), 176, widescreenGauge, false, arcStroke);

            if (!largeTablet && !tablet)
            {
                canvas.Translate(30, 55);
            }
            // Same mapping as the first gauge: a stored 250 gives res 175, the start of the arc.
            double defaultValue = 500;
            if (Preferences.Default.ContainsKey("TouchPadSteps2"))
            {
                defaultValue = Convert.ToDouble(Preferences.Default.Get<string>("TouchPadSteps2", ""));
            }
            defaultValue -= 250;
            int res = Convert.ToInt32(((defaultValue * widescreenGauge) / 1000) + 175);
            var path = new SKPath();
            path.MoveTo(((325 - 180) * (float)Math.Cos(Math.PI * res / 180) + 325), -(((325 - 180) * (float)Math.Sin(Math.PI * res / 180)) - 325));
            path.ArcTo(new SKRect(30, 30, 620, 620), res, 0, false);
            path.ArcTo(new SKRect(180, 180, 180, 180), 0, 0, false);
            var sk = new SKPaint
            {
                Color = SKColor.Parse("#FF333333"),
                StrokeWidth = 30.0f,
                Style = SKPaintStyle.Stroke,
                IsAntialias = true
            };

            canvas.DrawPath(path, sk);
            // DRAW BALL
            canvas.DrawCircle((float)(350 - (180) * Math.Cos(Math.PI * res / 180)), -(float)((350 - (180) * Math.Sin(Math.PI * res / 180))) + 350, 30, new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.White
            });
            canvas.Translate(-350, 350);

            //UNSELECT PREVIOUS BUTTONS
            if (reArrange)
            {
                // Same selection handling as the first gauge.
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();
                VisualElement border = (VisualElement)this.FindByName("border1");
                border.Opacity = 0.5;
                border.BackgroundColor = color;
                selectedCanvas = border;
            }
        }

        /// <summary>
        /// Each read yields a new Action taking a state and an id; it sends state:id, such as
        /// released:A, and then marks the touch button as selected.
        /// </summary>
        public System.Action<string, string> TriggerButton => new System.Action<string, string>((action, id) =>
        {
            TriggerButtonById(action, id);
            TouchButtonSelected();
        });

        void TriggerButtonById(String state, String key)
        {
            StartCommunicating(state + ":" + key);
            lastInteracted = DateTime.Now;
        }

        /// <summary>
        /// Sends the eight N-prefixed codes from NU round to NUL and then pressed:all, pausing 100
        /// ms after each with Thread.Sleep, which blocks the calling thread, then starts the
        /// sequence again by calling itself.
        /// </summary>
        void autoStartCommunicating()
        {
            StartCommunicating("pressed:NU");
            Thread.Sleep(100);
            StartCommunicating("pressed:NUR");
            Thread.Sleep(100);
            StartCommunicating("pressed:NR");
            Thread.Sleep(100);
            StartCommunicating("pressed:NDR");
            Thread.Sleep(100);
            StartCommunicating("pressed:ND");
            Thread.Sleep(100);
            StartCommunicating("pressed:NDL");
            Thread.Sleep(100);
            StartCommunicating("pressed:NL");
            Thread.Sleep(100);
            StartCommunicating("pressed:NUL");
            Thread.Sleep(100);
            StartCommunicating("pressed:all");
            Thread.Sleep(100);
            autoStartCommunicating();
        }

        /// <summary>
        /// Built afresh on each read, like the joystick actions; ExtractPressureData receives the
        /// control name.
        /// </summary>
        public System.Action GetPressureData => new System.Action(() =>
        {
            ExtractPressureData("PressureControl");
        }
);

        public System.Action GetPressureData2 => new System.Action(() =>
        {
            ExtractPressureData("PressureControl2");
        }
);




        /// <summary>
        /// The pressed message is sent on Android, and on iOS only while player.ForceEnabled() is
        /// false; in every case the button is highlighted and the ad rotation advances.
        /// </summary>
        void RTButton_Pressed(object sender, EventArgs e)
        {
            button2 = (Button)sender;
            lastInteracted = DateTime.Now;
            if (DeviceInfo.Platform == DevicePlatform.Android || (DeviceInfo.Platform == DevicePlatform.iOS && !player.ForceEnabled()))
            {
                StartCommunicating("pressed:" + button2.Text);
            }
            button2.BackgroundColor = Colors.LightYellow;
            PersistAds();
        }

        /// <summary>
        /// On iOS with ForceEnabled on, the release only flashes the button for 150 ms and sends
        /// nothing; otherwise it sends released:&lt;Text&gt;, gives haptic feedback and clears the
        /// highlight. Either way pressure control 1 is marked selected.
        /// </summary>
        void RTButton_Released(object sender, EventArgs e)
        {
            PlayClickAsync();
            button5 = (Button)sender;
            if (DeviceInfo.Platform == DevicePlatform.iOS && player.ForceEnabled())
            {
                button5.BackgroundColor = Colors.LightYellow;
                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button5.BackgroundColor = Colors.Transparent;
                    return false;
                });
            }
            else
            {
                StartCommunicating("released:" + button5.Text);
                GiveFeedback();
                button5.BackgroundColor = Colors.Transparent;
            }
            PressControleSelected(1);
        }

        /// <summary>
        /// Same as RTButton_Pressed for this trigger.
        /// </summary>
        void LTButton_Pressed(object sender, EventArgs e)
        {
            button2 = (Button)sender;
            lastInteracted = DateTime.Now;
            if (DeviceInfo.Platform == DevicePlatform.Android || (DeviceInfo.Platform == DevicePlatform.iOS && !player.ForceEnabled()))
            {
                StartCommunicating("pressed:" + button2.Text);
            }
            button2.BackgroundColor = Colors.LightYellow;
            PersistAds();
        }

        /// <summary>
        /// Same as RTButton_Released, selecting pressure control 2.
        /// </summary>
        void LTButton_Released(object sender, EventArgs e)
        {
            PlayClickAsync();
            button4 = (Button)sender;
            if (DeviceInfo.Platform == DevicePlatform.iOS && player.ForceEnabled())
            {
                button4.BackgroundColor = Colors.LightYellow;
                // The timer resets the colour through sender, the same button that button4 holds
                // here.
                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    ((Button)sender).BackgroundColor = Colors.Transparent;
                    return false;
                });
            }
            else
            {
                StartCommunicating("released:" + button4.Text);
                GiveFeedback();
                button4.BackgroundColor = Colors.Transparent;
            }
            PressControleSelected(2);
        }
    }
}
