/*
 * Runs a login screen that takes a server IP, opens a WatsonTcp connection on port 8095 and turns
 * the messages the server sends into shared state in Rotinas. The connect handler builds the
 * client on a worker task and attaches the connect, disconnect and message handlers before calling
 * Connect. Those handlers run off the UI thread, so label, button and shell changes go through
 * Device.BeginInvokeOnMainThread. A channel message fills Rotinas.Canais, then LoadChannels builds
 * the group list and enables the other pages. A disconnect disables them again and empties the
 * shared lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LANVIRIA.classes;
using LANVIRIA.ViewModels;
using TIPTV_Rotinas;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANVIRIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {

        /// <summary>
        /// Other pages start disabled and are enabled only after a channel list arrives, and the
        /// entry is filled with the last IP saved under the "ip" key.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();

            BindingContext = new LoginViewModel();
            txtIP.SetAppThemeColor(Editor.TextColorProperty, Color.White, Color.White);
            Rotinas.appShell.EnablePages(false);
            txtIP.Text = config.getValue("ip");

        }

        private async void btnConnect_Clicked(object sender, EventArgs e)
        {
            try 
            {
                // The IP is saved before the attempt, so it is kept even when the connection
                // fails.
                config.setValue("ip", txtIP.Text);
                loading.IsRunning = true;
                btnConnect.IsEnabled = false;
                lblstatus.Text = "Connect to Server";
                // Client creation and Connect run on a worker thread; an exception thrown there
                // comes back through the await and reaches the catch below.
                await Task.Run(()=> {

                    ClientTCP.client = new WatsonTcp.WatsonTcpClient(txtIP.Text, 8095);
                    ClientTCP.client.Events.ServerConnected += ServerConnected;
                    ClientTCP.client.Events.ServerDisconnected += ServerDisconnected;
                    ClientTCP.client.Events.MessageReceived += MessageReceived;
                    ClientTCP.client.Connect();
                });

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                loading.IsRunning = false;
                
                // The button comes back only if no live connection exists; after a successful
                // connect it stays disabled until ServerDisconnected enables it.
                if (ClientTCP.client == null || !ClientTCP.client.Connected)
                {
                    btnConnect.IsEnabled = true;
                }
            }
        }

        private void MessageReceived(object sender, WatsonTcp.MessageReceivedEventArgs args)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => { 
                    lblstatus.Text = "Message Receive";
                });
                // The outer Recursos envelope is decoded first, and its Type decides how the inner
                // Data bytes are decoded, for example Canais yields a List<MinMidiaIptv>;
                // UnitySerialize, Configuracao and unknown types are received but do nothing.
                Recursos _rec = RecursosRotinas.FromByteArray<Recursos>(args.Data);
                switch (_rec.Type)
                {
                    case RecursosType.EPG:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblstatus.Text = "EPG Receive";
                        });
                        Rotinas.Epg = RecursosRotinas.FromByteArray<List<Programme>>(_rec.Data);
                        break;
                    case RecursosType.Canais:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblstatus.Text = "Channels Receive";
                        });
                        Rotinas.Canais = RecursosRotinas.FromByteArray<List<MinMidiaIptv>>(_rec.Data);
                        // LoadChannels runs on the same receive thread, right after the list is
                        // replaced.
                        LoadChannels();
                        break;
                    case RecursosType.UnitySerialize:
                        break;
                    case RecursosType.Configuracao:
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                // A decoding error is shown as an alert on the main thread instead of leaving the
                // handler.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", e.Message, "OK"));
            }
        }

        private void ServerConnected(object sender, WatsonTcp.ConnectionEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblstatus.Text = "Connected! Await Info Response";
                btnConnect.IsEnabled = false;
            });

        }

        private void ServerDisconnected(object sender, WatsonTcp.DisconnectionEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConnect.IsEnabled = true;
                Rotinas.appShell.EnablePages(false);
                lblstatus.Text = "Fail to Connect";
                // Returning to page 0 and clearing the shared lists makes the next connection
                // start from empty collections, because LoadChannels only adds groups that are
                // missing.
                Rotinas.appShell.ChangePage(0);
                Rotinas.Canais.Clear();
                Rotinas.SelectedCanais.Clear();
                Rotinas.Grupos.Clear();
            });
        }

        private void LoadChannels()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblstatus.Text = "Loading Channels";
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    loading.IsRunning = true;
                });
                foreach (MinMidiaIptv canal in Rotinas.Canais)
                {
                    // The Contains check keeps Grupos free of duplicates: channels with groups A,
                    // B, A give Grupos [A, B].
                    if (!Rotinas.Grupos.Contains(canal.Grupo))
                    {
                        Rotinas.Grupos.Add(canal.Grupo);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblstatus.Text = "Group add " + canal.Grupo;
                        });
                    }
                }
                // Pages are enabled only after every group has been added.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Rotinas.appShell.EnablePages(true);
                });

            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", e.Message, "OK"));
            }
            finally
            {
                // Runs after success or failure, so the spinner always stops, and this status text
                // is queued after any error alert.
                Device.BeginInvokeOnMainThread(() =>
                {
                    loading.IsRunning = false;
                    lblstatus.Text = "Remote Control Started";
                });
            }
        }

        private void DownloadLogo(string url, string path)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblstatus.Text = "Download Image Logo";
                });
                System.Net.WebClient _webClient = new System.Net.WebClient();
                // DownloadFileAsync returns before the file is written, and the download continues
                // in the background.
                _webClient.DownloadFileAsync(new Uri(url), path);
            }
            catch (Exception)
            {
            }
        }

        public string getDownloadPath(string fileName)
        {
            // The file name is placed in the MyDocuments special folder of the device.
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // Return the path combined with the file name
            return System.IO.Path.Combine(path, fileName);
        }


    }
}
