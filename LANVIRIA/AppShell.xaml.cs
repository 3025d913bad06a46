/*
 * Hosts the app's tab shell, forces the dark theme at startup, and lets callers show or hide
 * btnCanais, btnGrupos and btnFavoritos or select a tab by number.
 */
namespace LANVIRIA {
    
    
    public partial class AppShell : global::Xamarin.Forms.Shell {
        
        public AppShell() {
            this.InitializeComponent();
            // Overrides the device theme for the whole application.
            global::Xamarin.Forms.Application.Current.UserAppTheme = global::Xamarin.Forms.OSAppTheme.Dark;
        }
        
        public void EnablePages(bool value)
        {
            btnCanais.IsVisible = value;
            btnGrupos.IsVisible = value;
            btnFavoritos.IsVisible = value;

            // Hiding leaves the current tab selection unchanged.
            if (value)
            {
                tabs.CurrentItem = btnGrupos;
            }
        }
        
        public void ChangePage(int num)
        {
            // Numbers outside 0 to 3 change nothing.
            switch (num)
            {
                case 0: tabs.CurrentItem = btnlogin; break;
                case 1: tabs.CurrentItem = btnGrupos; break;
                case 2: tabs.CurrentItem = btnCanais; break;
                case 3: tabs.CurrentItem = btnFavoritos; break;
            }
        }
    }
}
