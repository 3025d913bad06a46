/*
 * Shows the channels of the selected group, each with its first remaining programme title and a
 * time fraction, lets the user filter them by title, and sends a tapped channel over a shared TCP
 * client. Channels, EPG and page title are static state on Rotinas, refreshed each time the page
 * appears.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANVIRIA.classes;
using TIPTV_Rotinas;
using LANVIRIA.ViewModels;
using WatsonTcp;

namespace LANVIRIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        public ItemsPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Drops programmes that have already ended, so the first match per channel below is
            // not a finished one.
            Rotinas.Epg.RemoveAll(a => a.tmStop < DateTime.Now);
            try
            {
                if (Rotinas.SelectedCanais.Count <= 0)
                {
                    // With nothing selected, defaults to the first group; if Grupos is empty this
                    // throws and the catch leaves the page unchanged.
                    Rotinas.SelectedCanais = Rotinas.Canais.Where(a => a.Grupo == Rotinas.Grupos[0]).ToList();
                    Rotinas.Title = Rotinas.Grupos[0];
                }
                Title = Rotinas.Title;
                foreach (MinMidiaIptv canal in Rotinas.SelectedCanais)
                {
                    foreach (Programme epg in Rotinas.Epg.Where(x => x.channel == canal.MidiaID).ToList())
                    {
                        canal.CurrentEPG = epg.title.value.ToString();
                        double duracaoEPG = (epg.tmStop - epg.tmStart).TotalMinutes;
                        // Fraction of the programme still remaining, e.g. 15 of 60 minutes left
                        // gives 25, then 0.25 on the next line.
                        float tempoAtualEpg = (float)((epg.tmStop - DateTime.Now).TotalMinutes / duracaoEPG) * 100;
                        canal.EpgTime = (float)Math.Round(tempoAtualEpg / 100, 2);
                        break;
                    }
                }
                // Clearing first makes the list rebind even though the same list instance is
                // reassigned.
                lstCanais.ItemsSource = null;
                lstCanais.ItemsSource = Rotinas.SelectedCanais;
                txtfindCanal.Text = "";
            }
            catch { }
        }

        private async void lstCanais_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                MinMidiaIptv canal = e.Item as MinMidiaIptv;
                Recursos recurso = new Recursos()
                {
                    Type = RecursosType.File,

                    Data = canal.ToByteArray<MinMidiaIptv>()
                };
                // The channel bytes are wrapped in a Recursos and serialized again, so the
                // receiver gets one framed payload.
                byte[] payloadCanal = recurso.ToByteArray<Recursos>();
                await ClientTCP.client.SendAsync(payloadCanal);
                DisplayAlert("Open", "Canal Aberto", "OK");
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private void txtfindCanal_TextChanged(object sender, TextChangedEventArgs e)
        {
            lstCanais.ItemsSource = null;
            // Case-insensitive substring match within the current group; empty text matches every
            // channel.
            lstCanais.ItemsSource = Rotinas.SelectedCanais.Where(a => a.Title.ToLower().Contains(txtfindCanal.Text.ToLower()));
        }
    }
}
