/*
 * Shows the groups kept in the shared classes.Rotinas state and, when one is tapped, stores that
 * group as the title and its matching channels before asking the shell to change page. The list is
 * rebound each time the page appears.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANVIRIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pgGrupos : ContentPage
    {
        public pgGrupos()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing first makes the ListView rebind even when Grupos is still the same
            // collection instance.
            this.lstGrupos.ItemsSource = null;
            this.lstGrupos.ItemsSource = classes.Rotinas.Grupos;
        }

        private void lstGrupos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                String Grupo = e.Item.ToString();
                classes.Rotinas.Title = e.Item.ToString();

                // Matches Grupo by exact string; an empty match still navigates.
                classes.Rotinas.SelectedCanais = classes.Rotinas.Canais.Where(a => a.Grupo == Grupo).ToList();
                
                // Runs only after Title and SelectedCanais are set.
                classes.Rotinas.appShell.ChangePage(2);
            }

            catch(Exception ex)
            {
                // Any failure in the tap handling, such as a null item, is shown as an alert.
                DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
