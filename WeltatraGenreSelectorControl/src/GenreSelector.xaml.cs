using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Weltatra.GenreSelectorControl.GenreModels.MenuGenreModels;
using Weltatra.GenreSelectorControl.Properties;

namespace Weltatra.GenreSelectorControl {
    /// <summary>
    /// A button showing the selected genre that opens the genre menu (from the MenuData setting).
    /// The selection is kept in the SelectedGenre setting, so it comes back at the next start.
    /// </summary>
    public partial class GenreSelector : UserControl, INotifyPropertyChanged {
        private readonly GenreMenu rootMenu;

        public event PropertyChangedEventHandler PropertyChanged;

        public GenreSelector() {
            InitializeComponent();

            rootMenu = GenreMenu.Parse( Settings.Default.MenuData );
            foreach ( GenreMenuBase child in rootMenu.Children ) {
                genreMenu.Items.Add( CreateMenuItem( child ) );
            }
            genreName.Text = rootMenu.GetDisplayName( SelectedGenre );
        }

        /// <summary>
        /// Selected genre id, -1 when none is selected. Raises PropertyChanged when it changes.
        /// </summary>
        public int SelectedGenre {
            get {
                return Settings.Default.SelectedGenre;
            }
            set {
                if ( value != Settings.Default.SelectedGenre ) {
                    SetGenreNoNotify( value );
                    PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "SelectedGenre" ) );
                }
            }
        }

        /// <summary>
        /// Selects a genre (and stores it) without raising PropertyChanged
        /// </summary>
        public void SetGenreNoNotify( int genreId ) {
            Settings.Default.SelectedGenre = genreId;
            Settings.Default.Save();
            genreName.Text = rootMenu.GetDisplayName( genreId );
        }

        private MenuItem CreateMenuItem( GenreMenuBase element ) {
            var menuItem = new MenuItem { Header = element.Name };
            var menu = element as GenreMenu;
            if ( menu != null ) {
                foreach ( GenreMenuBase child in menu.Children ) {
                    menuItem.Items.Add( CreateMenuItem( child ) );
                }
            } else {
                int genreId = ( (GenreMenuItem)element ).GenreId;
                menuItem.Click += ( s, e ) => SelectedGenre = genreId;
            }
            return menuItem;
        }

        private void OnGenreButtonClick( object sender, RoutedEventArgs e ) {
            genreMenu.PlacementTarget = genreButton;
            genreMenu.IsOpen = true;
        }
    }
}
