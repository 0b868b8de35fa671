using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Zeroconf;
using System.Timers;
using System.Numerics;
#if ANDROID
using AndroidVibrator = Android.OS.Vibrator;
using AndroidVibrationEffect = Android.OS.VibrationEffect;
#endif
using Microsoft.Maui.Devices;
using System.Linq;
using Microsoft.Maui.Dispatching;
using VGamepad.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using Plugin.MauiMTAdmob;
using Google.Apis.AndroidPublisher.v3.Data;
using Google.Apis.AndroidPublisher.v3;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using AudioPlayEx;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;
using Plugin.StoreReview;

namespace VGamepad;

public partial class MainPage : ContentPage
{

    public void WakeUp(bool android = false)
    {
        try
        {
            sleep = false;
            gameInProgress = false;
            persisting = false;
            if (!firstLoad)
            {
                if (!string.IsNullOrEmpty(joyOnMotion))
                {
                    Task.Run(() =>
                    {
                        this.Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            if (joyOnMotion == "0")
                            {
                                TurnOnNaviMotionTemp();
                            }
                            if (joyOnMotion == "1")
                            {
                                TurnOnJoy1MotionTemp();
                            }
                            if (joyOnMotion == "2")
                            {
                                TurnOnJoy2MotionTemp();
                            }
                            joyOnMotion = "";
                            return false;
                        });
                    });
                    Task.Run(() =>
                    {
                        ShowConnectedLED(false);
                        DisconnectFromServer();
                        clientSocket.BeginConnect(new IPEndPoint(IPAddress.Parse(serverIPaddress.ToString()), currentPort), new AsyncCallback(ConnectCallback), clientSocket);
                        StartCommunicating("released:allall");
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                               {
                                   StartCommunicating("released:allall");
                                   return false;
                               });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1500), () =>
                           {
                               StartCommunicating("released:allall");
                               return false;
                           });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
                           {
                               StartCommunicating("released:allall");
                               return false;
                           });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(2500), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(3000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(3500), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                        this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(4000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                    }).ContinueWith(t => HandleReconnect(), TaskContinuationOptions.OnlyOnFaulted);
                }

            }
            if (DateTime.Now.Subtract(lastInteracted).TotalSeconds > App.IdleTime)
            {
                StopBodyTracker();
            }
            Task.Run(() =>
            {
                this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    Connect();
                    return false;
                });
            });
        }
        catch
        {
            HandleReconnect();
        }
    }

    public void Sleep(bool android = false)
    {
        try
        {
            if (motionControl)
            {
                joyOnMotion = "0";
                TurnOffNaviMotionTemp();
            }
            else if (joy1Motion)
            {
                joyOnMotion = "1";
                TurnOffJoy1MotionTemp();
            }
            else if (joy2Motion)
            {
                joyOnMotion = "2";
                TurnOffJoy2MotionTemp();
            }
            StartCommunicating("released:allall");
            sleep = true;
        }
        catch
        {

        }
    }

    void SuggestJoy1MotionSwitch()
    {
        RunOnUiThread(() =>
        {
            AskMotionControl();

        });
    }


    private async void GetPassFromUser()
    {
        if (!getPassInUse)
        {
            if (!string.IsNullOrEmpty(serverIPaddress?.ToString()))
            {
                getPassInUse = true;
                RunOnUiThread(async () =>
                {
                    string result = await DisplayPromptAsync("Password", "Please Set A Password To Secure Your Connection", "Save", "Cancel", "1234", 16, Keyboard.Text);
                    player.FullScreen();
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        wrongPass = true;
                        RemoveSetting("ServerPass");
                        serverPass = "";
                        DisconnectFromServer();
                        clientSocket = null;
                        serverPass = result;
                        Preferences.Default.Set("ServerPass", serverPass.ToString());
                        Connect();
                        getPassInUse = false;
                    }
                    else
                    {
                        getPassInUse = false;
                        return;
                    }
                    getPassInUse = false;
                });
            }
        }
        if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
        {
            this.Dispatcher.StartTimer(TimeSpan.FromSeconds(4), () =>
            {
                if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
                {
                    if (!getPassInUse)
                    {
                        getPassInUse = false;
                        GetPassFromUser();
                    }
                }
                return false;
            });
        }
    }

    private async void SetFirstControllerTheme()
    {
        ChangeBackground("xboxnone");
        controllerTheme = "XBOXnone.png";
        RemoveSetting("ControllerTheme");
        Preferences.Default.Set("ControllerTheme", controllerTheme.ToString());
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            if (firstLoad)
            {
                hasSoundObject = TryGetSetting("HasSound", hasSound);
                if (!string.IsNullOrEmpty(hasSoundObject?.ToString()))
                {
                    hasSound = Convert.ToBoolean(hasSoundObject);
                    SoundSwitch.IsToggled = hasSound;

                }
                else
                {

                    SoundSwitch.IsToggled = hasSound;
                }

                hasHapticObject = TryGetSetting("HasHaptic", hasHaptic);
                if (!string.IsNullOrEmpty(hasHapticObject?.ToString()))
                {
                    hasHaptic = Convert.ToBoolean(hasHapticObject);
                    HapticSwitch.IsToggled = hasHaptic;

                }
                else
                {

                    HapticSwitch.IsToggled = hasHaptic;
                }

                controllerTheme = TryGetSetting("ControllerTheme", "");
                if (controllerTheme == null || string.IsNullOrEmpty(controllerTheme.ToString()))
                {
                    SetFirstControllerTheme();
                }
                serverPass = TryGetSetting("ServerPass", "");
                if (serverPass != null && !string.IsNullOrEmpty(serverPass.ToString()))
                {
                    wrongPass = false;
                }

                FirstSuccessUse = Preferences.Default.Get("FirstSuccessUse", DateTime.MaxValue);

                Task.Run(() =>
                {
                    this.Dispatcher.StartTimer(TimeSpan.FromSeconds(8), () =>
                    {
                        serverPass = TryGetSetting("ServerPass", "");
                        if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
                        {
                            GetPassFromUser();
                        }
                        return false;
                    });
                });

                player = IPlatformApplication.Current.Services.GetService<IAudio>();

                MakeGlowLED();
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    motionControlObject = TryGetSetting("MotionControl", motionControl);
                    if (!string.IsNullOrEmpty(motionControlObject?.ToString()))
                    {
                        motionControl = Convert.ToBoolean(motionControlObject);
                        MotionControlSwitch.IsToggled = motionControl;
                    }
                    else
                    {
                        MotionControlSwitch.IsToggled = motionControl;
                    }
                    return false;
                });
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    if (!Preferences.Default.ContainsKey("Joy1MotionSwitch") && Preferences.Default.ContainsKey("Joy2MotionSwitch"))
                    {
                        SuggestJoy1MotionSwitch();
                    }
                    LoadConsentForm();
                    return false;
                });
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
                   {

                       Joy1MotionSwitchObject = TryGetSetting("Joy1MotionSwitch", joy1Motion);
                       if (Preferences.Default.ContainsKey("Joy1MotionSwitch"))
                       {
                           if (!string.IsNullOrEmpty(Joy1MotionSwitchObject?.ToString()))
                           {
                               joy1Motion = Convert.ToBoolean(Joy1MotionSwitchObject);
                               Joy1MotionSwitch.IsToggled = joy1Motion;
                           }
                           else
                           {
                               Joy1MotionSwitch.IsToggled = joy1Motion;
                           }
                       }
                       else
                       {
                           Joy1MotionSwitch.IsToggled = joy1Motion;
                       }

                       return false;
                   });
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    Joy2MotionSwitchObject = TryGetSetting("Joy2MotionSwitch", joy2Motion);
                    if (!string.IsNullOrEmpty(Joy2MotionSwitchObject?.ToString()))
                    {
                        joy2Motion = Convert.ToBoolean(Joy2MotionSwitchObject);
                        Joy2MotionSwitch.IsToggled = joy2Motion;
                    }
                    else
                    {
                        Joy2MotionSwitch.IsToggled = joy2Motion;
                    }

                    return false;
                });

                reverseObject = TryGetSetting("Reverse", reverse);
                if (!string.IsNullOrEmpty(reverseObject?.ToString()))
                {
                    reverse = Convert.ToBoolean(reverseObject);
                    ReverseSwitch.IsToggled = reverse;
                }
                else
                {
                    ReverseSwitch.IsToggled = reverse;
                }
                xAxisOnlyObject = TryGetSetting("xAxisOnly", xAxisOnly);
                if (!string.IsNullOrEmpty(xAxisOnlyObject?.ToString()))
                {
                    xAxisOnly = Convert.ToBoolean(xAxisOnlyObject);
                    XaxisSwitch.IsToggled = xAxisOnly;
                }
                else
                {
                    XaxisSwitch.IsToggled = xAxisOnly;
                }

                minSensObject = TryGetSetting("MinSensitivity", "");
                if (!string.IsNullOrEmpty(minSensObject?.ToString()))
                {
                    bool isMinMax;
                    if (bool.TryParse(minSensObject?.ToString(), out isMinMax))
                    {
                        if (isMinMax)
                        {
                            minSens = 6;
                        }
                        else
                        {
                            minSens = 0;
                        }
                    }
                    else
                    {
                        minSens = Convert.ToDouble(minSensObject);
                    }
                }
                MinSense(minSens);

                SensitivitySlider.Scale = DeviceInfo.Platform == DevicePlatform.Android ? 1.4 : 1;
                shockObject = TryGetSetting("Shock", shock);
                if (!string.IsNullOrEmpty(shockObject?.ToString()))
                {
                    shock = Convert.ToBoolean(shockObject);
                    ShockSwitch.IsToggled = shock;
                }
                else
                {
                    ShockSwitch.IsToggled = shock;
                }

                #region ContinuousTouchTriggeredAdvert
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(15), () =>
                {
                    AdvertizeContiousTouchObject = TryGetSetting("AdvertizeContiousTouch", advertizeContiousTouch);
                    if (!string.IsNullOrEmpty(AdvertizeContiousTouchObject?.ToString()))
                    {
                        advertizeContiousTouch = Convert.ToBoolean(AdvertizeContiousTouchObject);
                    }
                    else
                    {
                        AdvertizeContiousTouch();
                    }
                    return false;
                });
                #endregion
                continuousTouchObject = TryGetSetting("ContinuousTouch", continuousTouch);
                if (!string.IsNullOrEmpty(continuousTouchObject?.ToString()))
                {
                    continuousTouch = Convert.ToBoolean(continuousTouchObject);
                    XYBASwitch.IsToggled = continuousTouch;
                }
                else
                {
                    XYBASwitch.IsToggled = continuousTouch;
                }

                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(100), () =>
                {
                    guidedObject = TryGetSetting("Guided", "");
                    if (string.IsNullOrEmpty(guidedObject?.ToString()))
                    {
                        GuideUser();
                    }
                    return false;
                });


                bodyTrackerFirstTimeUseObject = TryGetSetting("BodyTrackerFirstTimeUse", bodyTrackerFirstTimeUse);
                if (!string.IsNullOrEmpty(bodyTrackerFirstTimeUseObject?.ToString()))
                {
                    bodyTrackerFirstTimeUse = Convert.ToBoolean(bodyTrackerFirstTimeUseObject);
                }
              

                JoyConSensitivitySlider.Scale = DeviceInfo.Platform == DevicePlatform.Android ? 1.4 : 1;
                MouseSlider.Scale = DeviceInfo.Platform == DevicePlatform.Android ? 1.4 : 1;
                leftlastSent = DateTime.Now;
                rightlastSent = DateTime.Now;
                leftFootlastSent = DateTime.Now;
                rightFootlastSent = DateTime.Now;
                CrossMauiMTAdmob.Current.OnRewardedClosed += (sender, args) =>
                {
                    HandleFinishedAd();
                };
                CrossMauiMTAdmob.Current.OnInterstitialClosed += (sender, args) =>
                {
                    HandleFinishedAd();
                };
                CrossMauiMTAdmob.Current.OnUserEarnedReward += (sender, args) =>
                {
                    HandleRewarded();
                };

                FixLayout(false);
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    _bodyTracker = IPlatformApplication.Current.Services.GetService<IBodyTracker>();
                }

            }
            model = new MainPageViewModel();
            BindingContext = model;
            LoadBanner();
            adType = await Global.GetAdType();
            currentPort = Global.GetCurrentPort();
            App.IdleTime = Global.GetIdleTime();
            App.APIip = Global.GetAPIip();
            promptForAd = Global.GetPromptForAd();
            App.IsPaid = Global.IsAppPaid();
            minutesToLock = Global.GetHoursToLock();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                PrivacyPolicy.IsVisible = false;
                TermsOfUse.IsVisible = false;
                waitTime = 2;
            }
            player?.EnableMultiCast();
            DiscoverIP();
            Connect();
            SetProducts();
            #region Sensitivity Set
            try
            {
                joyConSensObject = await SecureStorage.GetAsync("JoyConSensitivity");
            }
            catch { }
            if (!string.IsNullOrEmpty(joyConSensObject))
            {
                joyConSensi = (float)Convert.ToDecimal(joyConSensObject);
                JoyConSensitivitySlider.Value = joyConSensi;
            }
            else
            {
                JoyConSensitivitySlider.Value = joyConSensi;
            }

            try
            {
                mouseSensObject = await SecureStorage.GetAsync("MouseSens");
            }
            catch { }
            if (!string.IsNullOrEmpty(mouseSensObject))
            {
                mouseSensitivity = Convert.ToInt16(mouseSensObject);
                MouseSlider.Value = mouseSensitivity;
            }
            else
            {
                MouseSlider.Value = mouseSensitivity;
            }

            #endregion
            // The repeating timers are started on the first appearance only; they never stop.
            if (!timersStarted)
            {
                timersStarted = true;
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(1), MouseReport);
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(5), CollectGarbage);
            }

            deviceName = GetDeviceName();
            MouseControlSwitchObject = TryGetSetting("MouseControlSwitch", mouseControl);
            if (!string.IsNullOrEmpty(MouseControlSwitchObject?.ToString()))
            {
                mouseControl = Convert.ToBoolean(MouseControlSwitchObject);
                if (mouseControl) fromLoad = true;
                MouseControlSwitch.IsToggled = mouseControl;
            }
            else
            {
                MouseControlSwitch.IsToggled = mouseControl;
            }
            if (mouseControl)
            {
                EnableMouseControl();
            }
            else
            {
                DisableMouseControl();
            }
            await CheckSubscription(true);
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                this.Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    ChangeBackground(controllerTheme.ToString());
                    return false;
                });
            }
            else
            {
                ChangeBackground(controllerTheme.ToString());
            }

            SwitchContinuousTouch(continuousTouch);
            AdjustSettingsGrid();
            panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnControlTapped;


        }
        catch (Exception)
        {
        }

    }


    void DiscoverIP()
    {
        Task.Run(async () =>
        {
            while (responses == null || !responses.Any())
            {
                try
                {
                    if (responses == null || (!responses.Any() && DeviceInfo.Platform == DevicePlatform.iOS && ZeroconfResolver.IsiOSWorkaroundEnabled))
                    {
                        var domains = await ZeroconfResolver.GetiOSDomains();
                        var services = ZeroconfResolver.GetiOSInfoPlistServices(domains?.Count > 0 && domains != null && domains[0] != null ? domains[0] : null);
                        var resp = await ZeroconfResolver.ResolveAsync(services, TimeSpan.FromSeconds(waitTime), retries: 2, retryDelayMilliseconds: 2000);
                        responses = resp;
                    }
                    if (responses == null || !responses.Any())
                    {
                        var resp = await ZeroconfResolver.ResolveAsync("_vgamepad._tcp.local.", TimeSpan.FromSeconds(waitTime), retries: 2, retryDelayMilliseconds: 2000);
                        responses = resp;
                    }
                    if (responses == null || !responses.Any())
                    {
                        var resp = await ZeroconfResolver.ResolveAsync("_vgamepad._tcp", TimeSpan.FromSeconds(waitTime), retries: 2, retryDelayMilliseconds: 2000);
                        responses = resp;
                    }
                    responses = responses?.Where(d => d.DisplayName == "VGamepadServer")?.ToList();
                    if (responses == null || !responses.Any())
                    {
                        var domains = await ZeroconfResolver.BrowseDomainsAsync(TimeSpan.FromSeconds(waitTime), retries: 2, retryDelayMilliseconds: 2000);
                        var domain = domains?.Where(d => d.Key.Contains("vgamepad"))?.FirstOrDefault();
                        if (domain != null)
                        {
                            var resp = await ZeroconfResolver.ResolveAsync(domain != null ? domain.Key.Replace("VGamepadServer.", "") : null, TimeSpan.FromSeconds(waitTime), retries: 2, retryDelayMilliseconds: 2000);
                            responses = resp;
                        }
                        responses = responses?.Where(d => d.DisplayName == "VGamepadServer")?.ToList();
                    }
                    if (responses != null && responses.Any())
                    {
                        foreach (var host in responses)
                        {
                            foreach (var service in host.Services.Values)
                            {
                                if (service.Port == currentPort)
                                {
                                    RunOnUiThread(async () =>
                                    {
                                        if (host.IPAddress != serverIPaddress?.ToString())
                                        {
                                            otherSheetVisible = true;
                                            if (await DisplayAlert($"VGamepad Server Found!", $"VGamepad server found at IP: {host.IPAddress.ToString()}, would you like to save it?", "Yes", "No"))
                                            {
                                                serverIPaddress = host.IPAddress;
                                                SetServerIPValueText(serverIPaddress.ToString());
                                                Preferences.Default.Set("ServerIPAddress", serverIPaddress.ToString());
                                            }
                                            else
                                            {
                                                if (await DisplayAlert($"VGamepad Server Found!", $"{host.IPAddress.ToString()} is your server IP, save & connect to it?", "Yes", "No"))
                                                {
                                                    serverIPaddress = host.IPAddress;
                                                    SetServerIPValueText(serverIPaddress.ToString());
                                                    Preferences.Default.Set("ServerIPAddress", serverIPaddress.ToString());
                                                }
                                            }
                                            otherSheetVisible = false;
                                        }
                                    });
                                }
                            }
                        }
                    }


                }
                catch { }
                await Task.Delay(1000);
            }
        });

    }


    void AdjustSettingsGrid()
    {
        SettingsGrid.WidthRequest = App.Width - 20;
        ScrollView.WidthRequest = App.Width - 20;
    }

    bool CollectGarbage()
    {
        KeepConnect();
        CheckConnection();
        ReEnterIP();
        return true;
    }




    void KeepConnect()
    {
        try
        {
            if (clientSocket != null && !clientSocket.Connected)
            {
                clientSocket.BeginConnect(new IPEndPoint(IPAddress.Parse(serverIPaddress.ToString()), currentPort), new AsyncCallback(ConnectCallback), clientSocket);
            }
        }
        catch { }
    }


    bool MouseReport()
    {
        StartCommunicating(mouseReport);

        if (DateTime.Now.Subtract(lastInteracted).TotalSeconds > idleTime)
        {
            gameInProgress = false;
        }
        if (DateTime.Now.Subtract(lastInteracted).TotalSeconds > App.IdleTime)
        {
            ShowAds();
        }
        return true;
    }

    async Task StartReceivingAsync(Socket socket, CancellationToken cancellationToken = default)
    {
        try
        {
            byte[] buffer = new byte[socket.ReceiveBufferSize];

            while (socket.Connected && !cancellationToken.IsCancellationRequested)
            {
                int bytesRead = await socket.ReceiveAsync(buffer, SocketFlags.None, cancellationToken);
                if (bytesRead == 0)
                {
                    // Connection closed
                    break;
                }

                string message = Encoding.ASCII.GetString(buffer, 0, bytesRead).TrimEnd('\0');
                ProcessMessage(message);
            }
        }
        catch (OperationCanceledException)
        {
            // Task was canceled, exit gracefully
        }
        catch (SocketException ex)
        {
            Console.WriteLine($"Socket error: {ex.Message}");
            // Handle socket exceptions (e.g., disconnection)
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Unexpected error: {ex.Message}");
            // Handle other exceptions
        }
    }

    void ProcessMessage(string message)
    {
        if (message.StartsWith("Shock") && shock)
        {
            sections = message.Split(':');
            if (sections.LastOrDefault() == deviceName)
            {
                InterpretShock(sections);
                wrongPass = false;
                return;
            }
        }
        else if (!string.IsNullOrEmpty(serverPass?.ToString()) && message.Equals(serverPass.ToString()))
        {
            correctPassReceived = true;
            wrongPass = false;
            ShowConnectedLED(true);
        }
        else
        {
            if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(deviceName))
            {
                if ((message.StartsWith("registered") && message.Split(':')?.LastOrDefault() == deviceName) || message.StartsWith(deviceName))
                {
                    registered = true;
                    return;
                }
            }
            if (message != " " && !correctPassReceived && !gameInProgress)
            {
                wrongPass = true;
                ShowConnectedLED(false);
            }
        }
    }


}
