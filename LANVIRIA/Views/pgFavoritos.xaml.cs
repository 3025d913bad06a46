/*
 * Each time the page appears, it drops finished programmes from the shared guide list and then
 * lists the channels marked as favourite. Each listed channel gets the title of its first
 * remaining guide entry and the fraction of that programme still to run. Tapping a channel wraps
 * it in a channel-typed Recursos envelope, sends the bytes over the shared TCP client and confirms
 * with an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANVIRIA.classes;
using TIPTV_Rotinas;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANVIRIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pgFavoritos : ContentPage
    {
        public pgFavoritos()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Pruning first means every guide entry matched below has not yet ended.
            LANVIRIA.classes.Rotinas.Epg.RemoveAll(x => x.tmStop < DateTime.Now);

            try
            {
                List<MinMidiaIptv> canais = classes.Rotinas.Canais.Where(x => x.Favorito == true).ToList();

                foreach (MinMidiaIptv canal in canais)
                {
                    foreach (Programme epg in classes.Rotinas.Epg.Where(x => x.channel == canal.MidiaID).ToList())
                    {
                        canal.CurrentEPG = epg.title.value.ToString();

                        double totalMinutes = (epg.tmStop - epg.tmStart).TotalMinutes;
                        // Example: a 60-minute programme with 15 minutes left gives 25, so EpgTime
                        // becomes 0.25.
                        float diff = (float)((epg.tmStop - DateTime.Now).TotalMinutes / totalMinutes) * 100;
                        canal.EpgTime = (float)Math.Round((diff / 100f), 2);

                        // Only the first matching entry in list order is used.
                        break;
                    }
                }

                lstCanais.ItemsSource = null;
                lstCanais.ItemsSource = canais;
            }
            catch { }
        }

        private async void lstCanais_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                MinMidiaIptv canal = (MinMidiaIptv)e.Item;

                Recursos res = new Recursos()
                {
                    Type = RecursosType.Canal,
                    Data = RecursosRotinas.ToByteArray(canal)
                };

                byte[] b = RecursosRotinas.ToByteArray(res);
                await LANVIRIA.classes.ClientTCP.client.SendAsync(b);

                await DisplayAlert("Open", "Canal Aberto", "OK");

            }
            catch (Exception ex)
            {
                // Failures in the cast, the serialization or the send are all reported here.
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
